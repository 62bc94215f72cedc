using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;

using PluginInstaller.InstallableExtension;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace PluginInstaller.ViewModels;

/// <summary>
///     One extension's tile: its install state, its program, and the command that installs it and then shows the result.
/// </summary>
public partial class ExtensionViewModel : ReactiveObject
{
    public ExtensionViewModel(ExtensionTypes type)
    {
        Type = type;
        ExtensionProvider = InstallableExtension.ExtensionProvider.GetProvider(type);
        IsInstalled = ExtensionProvider?.IsInstalled ?? false;
        var program = ExtensionProvider?.ProgramPath;
        ShortVersionDesc = program is null ? null : Path.GetFileName(program);
        LongVersionDesc = program;
        ForceShowLongVersionDesc = ExtensionProvider is SeleniumDriverProvider;

        InstallExtensionCommand = ReactiveCommand.CreateFromTask(() => ExtensionProvider!.TryInstallExtensionAsync(), Observable.Return(ExtensionProvider != null));
        // The tile's state follows the result before the message box shows it.
        InstallExtensionCommand
            .Do(result => IsInstalled = result.IsInstalled)
            .SelectMany(ShowMessageInteraction.Handle)
            .Subscribe();
    }

    public ExtensionTypes Type { get; }

    /// <summary>
    ///     Null when the extension is not supported on this system.
    /// </summary>
    public ExtensionProvider? ExtensionProvider { get; }

    [Reactive]
    public partial bool IsInstalled { get; set; }

    [Reactive]
    public partial string? ShortVersionDesc { get; set; }

    [Reactive]
    public partial string? LongVersionDesc { get; set; }

    [Reactive]
    public partial bool ForceShowLongVersionDesc { get; set; }

    public ReactiveCommand<Unit, InstallationResult> InstallExtensionCommand { get; }

    public Interaction<InstallationResult, Unit> ShowMessageInteraction { get; } = new();
}
