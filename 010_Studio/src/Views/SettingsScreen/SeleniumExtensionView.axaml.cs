/*
 * Mirrors the web-driver component's view model onto the ExtensionPanel from the markup, where the
 * title and the always-shown long version text are fixed. Install state, icon and version texts
 * are observed with WhenAnyValue and moved to the main-thread scheduler before being written to
 * the panel. The icon depends only on IsInstalled. Bindings are disposed when the view
 * deactivates, and no message interaction is bound here.
 */
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.SettingsScreen;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive;
using MsBox.Avalonia.Enums;
using Avalonia.Threading;
using Studio.ViewModels;
using MsBox.Avalonia;
using Avalonia.Controls;
using NuGet.Versioning;

namespace Studio.Views.SettingsScreen;

/// <summary>
/// View for Selenium WebDriver Manager.
/// </summary>
public partial class SeleniumExtensionView :
    ReactiveUserControl<SeleniumExtensionProviderViewModel>
{
    public SeleniumExtensionView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // Watching the ViewModel.IsInstalled path also emits again when the ViewModel itself
            // is replaced.
            this.WhenAnyValue(v => v.ViewModel.IsInstalled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.ExtensionPanel.IsInstalled)
                .DisposeWith(d);

            this.WhenAnyValue(v => v.ViewModel.IsInstalled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(isInstalled => MapIconPath(isInstalled))
                .BindTo(this, v => v.ExtensionPanel.IconPath)
                .DisposeWith(d);

            this.WhenAnyValue(v => v.ViewModel.ShortVersionDesc)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.ExtensionPanel.ShortVersionDesc)
                .DisposeWith(d);

            this.WhenAnyValue(v => v.ViewModel.LongVersionDesc)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.ExtensionPanel.LongVersionDesc)
                .DisposeWith(d);

            // Only the command uses OneWayBind, so it is bound without the explicit main-thread
            // hop.
            this.OneWayBind(ViewModel, vm => vm.InstallExtensionCommand, v => v.ExtensionPanel.Command)
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// Maps the state (installed or not) to its icon.
    /// </summary>
    /// <param name="isInstalled">Indicates whether the component is installed.</param>
    /// <returns>The icon.</returns>
    private static string MapIconPath(
        bool isInstalled)
    {
        var resourceName = isInstalled ? "selenium_color.png" : "selenium_gray.png";
        return resourceName is null ? string.Empty
            : $"avares://Studio/Assets/Icons/{resourceName}";
    }
}
