/*
 * Mirrors a browser-extension view model onto the ExtensionPanel declared in the markup and turns
 * the view model's message requests into message boxes. Every binding is made inside WhenActivated
 * and tied to its disposable, so bindings live only while the view is active. Install state,
 * browser type and version texts flow one way from the view model into the panel, and the panel's
 * button runs the view model's install command. The icon needs both the type and the install
 * state, but it is recomputed only when IsInstalled changes.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using MsBox.Avalonia.Enums;
using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;
using ReactiveUI;
using Studio.Localization;

namespace Studio.Views.SettingsScreen;

/// <summary>
/// View of any browser extension.
/// </summary>
public partial class ExtensionView :
    ReactiveUserControl<ExtensionViewModel>
{
    public ExtensionView()
    {
        // Must run before the activation block, because the bindings below write to the
        // ExtensionPanel element from the markup.
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.IsInstalled, v => v.ExtensionPanel.IsInstalled)
                .DisposeWith(d);

            // The icon binding fires only on IsInstalled changes and reads Type from the current
            // ViewModel at that moment, so a change to Type alone leaves the old icon showing.
            this.OneWayBind(ViewModel, vm => vm.IsInstalled, v => v.ExtensionPanel.IconPath,
                    isInstalled => MapIconPath(ViewModel.Type, isInstalled))
                .DisposeWith(d);

            // The title depends only on the type; Chromium on Windows gets the Chrome caption.
            this.OneWayBind(ViewModel, vm => vm.Type, v => v.ExtensionPanel.Title,
                    type => MapTitle(type))
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ShortVersionDesc, v => v.ExtensionPanel.ShortVersionDesc)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.LongVersionDesc, v => v.ExtensionPanel.LongVersionDesc)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ForceShowLongVersionDesc, v => v.ExtensionPanel.ForceShowLongVersionDesc)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.InstallExtensionCommand, v => v.ExtensionPanel.Command)
                .DisposeWith(d);

            // The handler runs on the main-thread scheduler because message boxes touch UI
            // objects. An installed result shows a plain box with an OK button and no icon, and a
            // failed one shows an error box.
            this.BindInteraction(ViewModel, vm => vm.ShowMessageInteraction, context => Observable
                    .Start(() =>
                    {
                        // A null message or caption is shown as an empty string, not passed on as
                        // null.
                        var content = context.Input.Message ?? "";
                        var title = context.Input.Caption ?? "";
                        if (context.Input.IsInstalled)
                        {
                            MessageBoxes.ShowAsync(this.GetWindow(),
                                content,
                                title,
                                ButtonEnum.Ok,
                                Icon.None);
                        }
                        else
                        {
                            MessageBoxes.ShowErrorAsync(this.GetWindow(),
                                content,
                                title);
                        }

                        // Setting the output completes the interaction, which lets the view
                        // model's pending Handle call continue.
                        context.SetOutput(Unit.Default);
                    },
                    RxApp.MainThreadScheduler))
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// Maps the browser type and state (installed or not) to its icon.
    /// </summary>
    /// <param name="type">The browser type.</param>
    /// <param name="isInstalled">Indicates whether the browser is installed.</param>
    /// <returns>The icon</returns>
    private static string MapIconPath(
        ExtensionTypes type,
        bool isInstalled)
    {
        // Guard order per type maps to a colour or gray file, for example Chromium installed gives
        // chrome_color.png on Windows and chromium_color.png elsewhere. Any other type gives null.
        var resourceName = type switch
        {
            ExtensionTypes.Chromium when isInstalled =>
                OperatingSystem.IsWindows() ?
                    "chrome_color.png" :
                    "chromium_color.png",
            ExtensionTypes.Chromium when !isInstalled => "chromium_gray.png",
            ExtensionTypes.Firefox when isInstalled => "mozilla_color.png",
            ExtensionTypes.Firefox when !isInstalled => "mozilla_gray.png",
            ExtensionTypes.Yandex when isInstalled => "yandex_color.png",
            ExtensionTypes.Yandex when !isInstalled => "yandex_gray.png",
            _ => null
        };

        return resourceName is null ? string.Empty 
            : $"avares://Studio/Assets/Icons/{resourceName}";
    }

    /// <summary>
    /// Map the browser type to its title.
    /// </summary>
    /// <param name="type">The browser type.</param>
    /// <returns>The title</returns>
    private static string MapTitle(ExtensionTypes type)
    {
        // The Windows-guarded Chromium arm must stay above the plain Chromium arm, or Chrome would
        // never be picked.
        return type switch
        {
            ExtensionTypes.Chromium when OperatingSystem.IsWindows() => UIElements.SettingsScreen_ChromeExtensionStackPanel,
            ExtensionTypes.Chromium => UIElements.SettingsScreen_ChromiumExtensionStackPanel,
            ExtensionTypes.Firefox => UIElements.SettingsScreen_FirefoxExtensionStackPanel,
            ExtensionTypes.Yandex => UIElements.SettingsScreen_YandexExtensionStackPanel,
            _ => null
        };
    }
}
