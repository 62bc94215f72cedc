using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Studio.Interactions;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.WelcomeScreen;
using Studio.Views.WelcomeScreen;
using Xunit;

namespace Studio.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void Start_shows_the_welcome_screen_with_the_no_licence_text()
    {
        var window = StudioStart.CreateMainWindow();
        window.Show();
        Dispatcher.UIThread.RunJobs();

        var main = Assert.IsType<MainViewModel>(window.DataContext);
        Assert.IsType<WelcomeScreenViewModel>(main.Router.GetCurrentViewModel());

        // No licence file: the licence check refuses, and the screen shows the demo text and the add link.
        var welcome = window.GetVisualDescendants().OfType<WelcomeScreenView>().First();
        Assert.Equal(Localization.UIElements.AboutWindow_LicenseContentLabel_DemoMode, welcome.LicenseContentTextBlock.Text);
        Assert.True(welcome.AddLicenseStackPanel.IsVisible);
        window.Close();
    }

    [AvaloniaFact]
    public void Theme_comes_from_the_settings_file()
    {
        var settings = new ApplicationSettings { AppTheme = AppTheme.Dark };
        settings.Save();

        Assert.True(ApplicationSettings.TryLoad(out var loaded));
        App.SetAppTheme(loaded.AppTheme);
        Assert.Equal(ThemeVariant.Dark, Avalonia.Application.Current!.ActualThemeVariant);
        var dark = (ISolidColorBrush)Avalonia.Application.Current.GetResource("WelcomeScreen.BackgroundBrush")!;
        // The views take their brushes as static resources: they get the dark ones too.
        Assert.Equal(dark.Color, ((ISolidColorBrush)new WelcomeScreenView().Background!).Color);

        App.SetAppTheme(AppTheme.Light);
        var light = (ISolidColorBrush)Avalonia.Application.Current.GetResource("WelcomeScreen.BackgroundBrush")!;
        Assert.NotEqual(light.Color, dark.Color);
        File.Delete(ApplicationSettings.FilePath);
    }
}

public class RecentFilesTests
{
    [AvaloniaFact]
    public void Recent_files_are_searched_and_sorted()
    {
        // Other tests open files too, into the same settings.
        ApplicationSettings.Default.RecentFiles.Clear();
        var window = StudioStart.CreateMainWindow();
        var welcome = ((MainViewModel)window.DataContext!).WelcomeScreenViewModel;
        welcome.Open("/work/b/zeta.evvivio");
        welcome.Open("/work/a/alpha.evvivio");
        welcome.Open("/work/c/beta.proj");

        Assert.Equal(new[] { "beta.proj", "alpha.evvivio", "zeta.evvivio" }, welcome.StoryItems.Select(i => i.Name));

        welcome.SelectedSortType = RecentFilesSortType.Name;
        Assert.Equal(new[] { "alpha.evvivio", "beta.proj", "zeta.evvivio" }, welcome.StoryItems.Select(i => i.Name));

        welcome.SearchQuery = "EVVIVIO";
        Assert.Equal(new[] { "alpha.evvivio", "zeta.evvivio" }, welcome.StoryItems.Select(i => i.Name));

        // The list is kept in the settings file.
        Assert.True(ApplicationSettings.TryLoad(out var saved));
        Assert.Equal("/work/c/beta.proj", saved.RecentFiles[0]);
    }
}

public class MessageTests
{
    [AvaloniaFact]
    public void A_background_connection_error_shows_its_message_box()
    {
        var opened = new List<Window>();
        using var _ = Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => opened.Add(window));

        var handled = MessageInteractions.MasterBackgroundConnectionError.Handle(new IOException("disk")).ToTask();
        Dispatcher.UIThread.RunJobs();

        // App's handler: a read failure gets the fixed read-error text under the Master connection caption.
        var box = Assert.Single(opened);
        Assert.Equal(Localization.Messages.MessageBox_MasterConnection_Title, box.Title);
        Assert.Contains(box.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == Localization.Messages.MessageBox_MasterConnection_ReadError);
        Assert.False(handled.IsCompleted);

        box.Close();
        for (var i = 0; i < 500 && !handled.IsCompleted; i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }

        Assert.True(handled.IsCompletedSuccessfully);
    }
}
