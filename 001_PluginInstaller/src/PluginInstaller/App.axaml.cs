using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

using ObsaNex.Helpers.Extensions;

using PluginInstaller.ViewModels;
using PluginInstaller.Views;

using Splat;

namespace PluginInstaller;

/// <summary>
///     Represents the application.
/// </summary>
public class App : Application
{
    /// <inheritdoc/>
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // Process functions are registered here only under the desktop lifetime. Console mode
        // never builds this app, so it registers them itself.
        if (ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime)
        {
            return;
        }

        Locator.CurrentMutable.RegisterProcessFunctions();
    }

    /// <inheritdoc/>
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The window gets its view model before the base call completes framework startup.
            desktop.MainWindow = new MainWindow
            {
                ViewModel = new MainWindowViewModel(),
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
