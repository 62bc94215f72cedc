using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.WelcomeScreen;

namespace Studio.Views.WelcomeScreen;

/// <summary>
/// A row of the Welcome screen's recent files: the name over the folder; a click opens the file.
/// </summary>
public class RecentFileView : ReactiveUserControl<RecentFileViewModel>
{
    public RecentFileView()
    {
        var name = new TextBlock { Classes = { "size-14", "semibold" } };
        var folder = new TextBlock { Classes = { "product-version", "size-12" } };
        var button = new Button
        {
            Classes = { "recent-file" },
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Content = new StackPanel { Children = { name, folder } },
        };
        Content = button;

        this.WhenActivated(d =>
        {
            name.Text = ViewModel?.Name;
            folder.Text = ViewModel?.Folder;
            ToolTip.SetTip(button, ViewModel?.Path);
            button.Command = ViewModel?.Open;
        });
    }
}
