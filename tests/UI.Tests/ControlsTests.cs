using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ReactiveUI;
using UI.Controls;
using UI.DragDrop;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(UI.Tests.TestApp))]

namespace UI.Tests;

public class TestApp : Application
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new StyleInclude(new Uri("avares://UI.Tests/")) { Source = new Uri("avares://UI/Themes/Controls.axaml") });
    }
}

/// <summary>
/// The UI kit's controls, each in a small window with the templates an application includes.
/// </summary>
public class ControlsTests
{
    private static Window Show(Control content)
    {
        var window = new Window { Width = 600, Height = 400, Content = content };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    private static void Click(Window window, Visual target)
    {
        var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    // A content presenter that is hidden does not put its content into the tree at all.
    private static bool Shown(Visual visual) => visual.GetVisualRoot() != null && visual.IsEffectivelyVisible;

    private static T Part<T>(TemplatedControl control, string name) where T : Control =>
        control.GetVisualDescendants().OfType<T>().Single(c => c.Name == name);

    private class PanelViewModel : ReactiveObject
    {
        private bool _isShowed;
        public bool IsShowed { get => _isShowed; set => this.RaiseAndSetIfChanged(ref _isShowed, value); }
    }

    [AvaloniaFact]
    public void A_sliding_panel_shows_and_hides_with_its_bound_flag()
    {
        var viewModel = new PanelViewModel();
        var panel = new SlidingPanel { Content = new TextBlock { Text = "settings" }, DataContext = viewModel };
        panel.Bind(SlidingPanel.IsShowedProperty, new Binding(nameof(PanelViewModel.IsShowed)));
        Show(new Grid { Children = { new TextBlock { Text = "main" }, panel } });
        Assert.False(panel.IsVisible);

        viewModel.IsShowed = true;
        Dispatcher.UIThread.RunJobs();
        Assert.True(panel.IsVisible);
        Assert.True(panel.Bounds.Width > 0);

        // The flag binds two-way: hiding the panel tells the view model.
        panel.IsShowed = false;
        Assert.False(viewModel.IsShowed);
        Assert.False(panel.IsVisible);
    }

    [AvaloniaFact]
    public void A_busy_indicator_covers_its_content_while_busy()
    {
        var clicks = 0;
        var button = new Button { Content = "run", HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center };
        button.Click += (_, _) => clicks++;
        var indicator = new BusyIndicator { Content = button, BusyContent = new TextBlock { Text = "working" }, IsBusy = true };
        var window = Show(indicator);

        var overlay = Part<Border>(indicator, "PART_BusyOverlay");
        Assert.True(overlay.IsEffectivelyVisible);
        Click(window, button);
        Assert.Equal(0, clicks);

        indicator.IsBusy = false;
        Dispatcher.UIThread.RunJobs();
        Assert.False(overlay.IsVisible);
        Click(window, button);
        Assert.Equal(1, clicks);
    }

    [AvaloniaFact]
    public void A_drop_down_shows_its_overlay_and_an_overlay_click_closes_it()
    {
        var ran = 0;
        var item = new EvvivioUiKitButton { Content = "new script", PathIconClasses = "icon script", Command = ReactiveCommand.Create(() => { ran++; }) };
        var toggle = new EvvivioUiKitButton { Content = "new", Width = 200 };
        var dropDown = new DropDownView { Button = toggle, OverlayContent = new StackPanel { Children = { item } }, PopupOffsetX = -11, PopupOffsetY = -13 };
        var window = Show(new StackPanel { Children = { dropDown } });
        var popup = Part<Popup>(dropDown, "PART_Popup");
        Assert.False(popup.IsOpen);

        Click(window, toggle);
        Assert.True(popup.IsOpen);
        Assert.True(Shown(item));
        var icon = Part<PathIcon>(item, "PART_PathIcon");
        Assert.Equal(new[] { "icon", "script" }, icon.Classes.ToArray());

        // The overlay lives in its own top level: click the item there.
        var popupRoot = (TopLevel)item.GetVisualRoot()!;
        var point = item.TranslatePoint(new Point(5, 5), popupRoot)!.Value;
        popupRoot.MouseDown(point, MouseButton.Left);
        popupRoot.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(1, ran);
        Assert.False(popup.IsOpen);
    }

    [AvaloniaFact]
    public void A_toggleable_control_switches_its_content()
    {
        var primary = new TextBlock { Text = "grid" };
        var secondary = new TextBlock { Text = "hidden tip" };
        var control = new ToggleableContentControl { PrimaryContent = primary, SecondaryContent = secondary };
        Show(control);
        Assert.True(Shown(primary));
        Assert.False(Shown(secondary));

        control.IsSecondaryContentActive = true;
        Dispatcher.UIThread.RunJobs();
        Assert.False(Shown(primary));
        Assert.True(Shown(secondary));
    }

    [AvaloniaFact]
    public void The_hamburger_menu_opens_and_closes_and_its_items_run_their_commands()
    {
        var saved = 0;
        var save = new HamburgerMenuItem { Content = "Save", Icon = new PathIcon(), Command = ReactiveCommand.Create(() => { saved++; }) };
        var settings = new HamburgerMenuItem { Content = "Settings" };
        var menu = new HamburgerMenu { Content = new TextBlock { Text = "screen" } };
        menu.MenuItems.Add(save);
        menu.SubMenuItems.Add(settings);
        var window = Show(menu);
        var label = Part<ContentPresenter>(save, "PART_ContentPresenter");
        var toggle = Part<ToggleButton>(menu, "PART_ToggleButton");
        Assert.False(label.IsVisible);
        Assert.True(Shown(settings));

        Click(window, toggle);
        Assert.True(menu.IsOpen);
        Assert.True(label.IsVisible);

        Click(window, save);
        Assert.Equal(1, saved);

        Click(window, toggle);
        Assert.False(menu.IsOpen);
        Assert.False(label.IsVisible);

        // The welcome screen hides the side bar.
        menu.IsSidebarVisible = false;
        Dispatcher.UIThread.RunJobs();
        Assert.False(Shown(save));
    }

    [AvaloniaFact]
    public void A_press_becomes_a_drag_only_once_the_pointer_moves_away_before_release()
    {
        var area = new Border { Background = Avalonia.Media.Brushes.White };
        var window = Show(area);
        var drags = new List<PointerPressedEventArgs>();
        using var _ = area.GetDraggingPressObservable(RoutingStrategies.Tunnel).Subscribe(drags.Add);

        // A click, and a press that moves less than the threshold, start nothing.
        window.MouseDown(new Point(100, 100), MouseButton.Left);
        window.MouseMove(new Point(102, 101), RawInputModifiers.LeftMouseButton);
        window.MouseUp(new Point(102, 101), MouseButton.Left);
        window.MouseMove(new Point(150, 150));
        Assert.Empty(drags);

        window.MouseDown(new Point(100, 100), MouseButton.Left);
        window.MouseMove(new Point(110, 100), RawInputModifiers.LeftMouseButton);
        window.MouseMove(new Point(120, 100), RawInputModifiers.LeftMouseButton);
        window.MouseUp(new Point(120, 100), MouseButton.Left);
        var drag = Assert.Single(drags);
        Assert.Equal(new Point(100, 100), drag.GetPosition(window));
    }

    [AvaloniaFact]
    public void An_extension_panel_runs_its_install_command_and_can_show_the_long_version_text()
    {
        var installs = 0;
        var panel = new ExtensionPanel
        {
            Title = "Chromium", ShortVersionDesc = "1.0", LongVersionDesc = "1.0 (needs 2.0)", IconPath = "avares://UI/Icons/",
            Command = ReactiveCommand.Create(() => { installs++; }),
        };
        var window = Show(new StackPanel { Children = { panel } });
        Assert.True(Part<TextBlock>(panel, "PART_ShortVersionDesc").IsVisible);
        Assert.False(Part<TextBlock>(panel, "PART_LongVersionDesc").IsVisible);
        Assert.Null(Part<Image>(panel, "PART_Icon").Source);

        Click(window, panel);
        Assert.Equal(1, installs);

        panel.ForceShowLongVersionDesc = true;
        Dispatcher.UIThread.RunJobs();
        Assert.False(Part<TextBlock>(panel, "PART_ShortVersionDesc").IsVisible);
        Assert.True(Part<TextBlock>(panel, "PART_LongVersionDesc").IsVisible);
    }
}
