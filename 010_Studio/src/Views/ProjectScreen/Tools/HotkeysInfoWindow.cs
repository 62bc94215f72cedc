using Avalonia;
using Avalonia.Controls;

namespace Studio.Views.ProjectScreen.Tools;

/// <summary>
/// Lists the main window's hotkeys.
/// </summary>
public class HotkeysInfoWindow : Window
{
    private static readonly (string Keys, string Action)[] Hotkeys =
    {
        ("Ctrl+N", Localization.UIElements.MainWindow_New),
        ("Ctrl+O", Localization.UIElements.MainWindow_Open),
        ("Ctrl+S", Localization.UIElements.MainWindow_Save),
        ("Ctrl+Shift+S", Localization.UIElements.MainWindow_SaveAs),
        ("Ctrl+I", Localization.UIElements.AboutWindow_Header),
        ("Ctrl+H", Localization.UIElements.EvvivioHotkeys_Title),
        ("F1", Localization.UIElements.WelcomeScreen_KnowledgeBaseCard_Title),
        ("Esc", Localization.UIElements.MainWindow_HamburgerMenu_BackToWelcomeScreen),
    };

    public HotkeysInfoWindow()
    {
        SizeToContent = SizeToContent.WidthAndHeight;
        CanResize = false;
        var grid = new Grid { Margin = new Thickness(16), ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        for (var i = 0; i < Hotkeys.Length; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var keys = new TextBlock { Text = Hotkeys[i].Keys, Classes = { "semibold" }, Margin = new Thickness(0, 4, 24, 4) };
            var action = new TextBlock { Text = Hotkeys[i].Action, Margin = new Thickness(0, 4) };
            Grid.SetRow(keys, i);
            Grid.SetRow(action, i);
            Grid.SetColumn(action, 1);
            grid.Children.Add(keys);
            grid.Children.Add(action);
        }

        Content = grid;
    }
}
