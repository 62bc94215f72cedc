using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Transformation;
using Avalonia.ReactiveUI;

using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;
using PluginInstaller.Controls;

using ReactiveUI;
using PluginInstaller.Resources;
using MsBox.Avalonia.Enums;
using PluginInstaller.Extensions;

namespace PluginInstaller.Views;

/// <summary>
///     Represents the extension control.
/// </summary>
public class ExtensionView : ReactiveUserControl<ExtensionViewModel>
{
    /// <summary>
    /// Set by InitializeComponent from the XAML name scope. It is null if no element with that name
    /// is found.
    /// </summary>
    internal ExtensionPanel ExtensionPanel;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExtensionView"/> class.
    /// </summary>
    public ExtensionView()
    {
        InitializeComponent();
        // Bindings live only while the view is active. DisposeWith drops them on deactivation.
        this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.IsInstalled, v => v.ExtensionPanel.IsInstalled).DisposeWith(d);
                // The icon depends on both Type and IsInstalled but is recomputed only when
                // IsInstalled changes, reading Type at that moment.
                this.OneWayBind(ViewModel, vm => vm.IsInstalled, v => v.ExtensionPanel.IconPath, isInstalled => MapIconPath(ViewModel!.Type, isInstalled)).DisposeWith(d);
                // The plugin type is formatted into the localised title template.
                this.OneWayBind(ViewModel, vm => vm.Type, v => v.ExtensionPanel.Title, type => string.Format(UIElements.SettingsScreen_PlugginTitle, type)).DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.ShortVersionDesc, v => v.ExtensionPanel.ShortVersionDesc).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.LongVersionDesc, v => v.ExtensionPanel.LongVersionDesc).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ForceShowLongVersionDesc, v => v.ExtensionPanel.ForceShowLongVersionDesc).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.InstallExtensionCommand, v => v.ExtensionPanel.Command).DisposeWith(d);

                this.BindInteraction(ViewModel, vm => vm.ShowMessageInteraction, HandleShowMessageAsync).DisposeWith(d);
            });
    }

    private static string MapIconPath(InstallableExtension.ExtensionTypes type, bool isInstalled)
    {
        // On Windows, Chrome uses the Google icons and elsewhere the Chromium ones. Both Citrix
        // types share one icon. An unlisted type gives an empty file name.
        var icon = (type, isInstalled) switch
        {
            (InstallableExtension.ExtensionTypes.Chrome, true) when OperatingSystem.IsWindows() => "google_color.png",
            (InstallableExtension.ExtensionTypes.Chrome, false) when OperatingSystem.IsWindows() => "google_gray.png",
            (InstallableExtension.ExtensionTypes.Chrome, true) => "chromium_color.png",
            (InstallableExtension.ExtensionTypes.Chrome, false) => "chromium_gray.png",
            (InstallableExtension.ExtensionTypes.Firefox, true) => "mozilla_color.png",
            (InstallableExtension.ExtensionTypes.Firefox, false) => "mozilla_gray.png",
            (InstallableExtension.ExtensionTypes.Yandex, true) => "yandex_color.png",
            (InstallableExtension.ExtensionTypes.Yandex, false) => "yandex_gray.png",
            (InstallableExtension.ExtensionTypes.CitrixReceiver, true) => "citrix_color.png",
            (InstallableExtension.ExtensionTypes.CitrixReceiver, false) => "citrix_gray.png",
            (InstallableExtension.ExtensionTypes.CitrixVirtualDesktop, true) => "citrix_color.png",
            (InstallableExtension.ExtensionTypes.CitrixVirtualDesktop, false) => "citrix_gray.png",
            (InstallableExtension.ExtensionTypes.Java, true) => "java_color.png",
            (InstallableExtension.ExtensionTypes.Java, false) => "java_gray.png",
            (InstallableExtension.ExtensionTypes.WindowsRemoteDesktop, true) => "windows_rdp_color.png",
            (InstallableExtension.ExtensionTypes.WindowsRemoteDesktop, false) => "windows_rdp_gray.png",
            (_, true) => string.Empty,
            (_, false) => string.Empty,
        };

        return $"avares://PluginInstaller/Icons/{icon}";
    }

    private async Task HandleShowMessageAsync(IInteractionContext<InstallableExtension.InstallationResult, Unit> context)
    {
        // A null message or caption becomes empty, so the box always receives strings.
        var message = context.Input.Message ?? string.Empty;
        var caption = context.Input.Caption ?? string.Empty;

        // A successful install shows a plain OK box, and any failure shows the error box.
        if (context.Input.IsInstalled)
        {
            // ConfigureAwait(true) keeps the continuation on the UI thread before the output is
            // set.
            await MessageBoxes.ShowAsync(this.GetWindow(), message, caption, ButtonEnum.Ok).ConfigureAwait(true);
        }
        else
        {
            await MessageBoxes.ShowErrorAsync(this.GetWindow(), message, caption).ConfigureAwait(true);
        }

        // Setting the output marks the interaction as handled, which lets the view model's
        // awaiting call resume.
        context.SetOutput(Unit.Default);
    }

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        ExtensionPanel = this.FindNameScope()?.Find<ExtensionPanel>("ExtensionPanel");
    }
}
