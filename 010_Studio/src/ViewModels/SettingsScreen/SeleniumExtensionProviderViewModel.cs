using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Interactions;
using Studio.Views.SettingsScreen;

namespace Studio.ViewModels.SettingsScreen;

/// <summary>
/// The web-drivers tile of the Settings panel: installed when the drivers folder holds a driver; its
/// command opens the web-driver manager.
/// </summary>
public class SeleniumExtensionProviderViewModel : ReactiveObject
{
    private bool _isInstalled;
    private string? _shortVersionDesc;

    public SeleniumExtensionProviderViewModel(string? driversDirectory = null)
    {
        LongVersionDesc = driversDirectory ?? WebDriverManagerViewModel.DefaultDriversDirectory;
        Refresh();
        InstallExtensionCommand = ReactiveCommand.CreateFromObservable(() =>
            DialogInteractions.ShowDialogInteraction.Handle(typeof(WebDriverManagerWindow)));
    }

    public bool IsInstalled { get => _isInstalled; set => this.RaiseAndSetIfChanged(ref _isInstalled, value); }

    /// <summary>The installed drivers' names.</summary>
    public string? ShortVersionDesc { get => _shortVersionDesc; set => this.RaiseAndSetIfChanged(ref _shortVersionDesc, value); }

    /// <summary>The drivers folder.</summary>
    public string LongVersionDesc { get; }

    public ReactiveCommand<Unit, Unit> InstallExtensionCommand { get; }

    /// <summary>Reads the drivers folder again.</summary>
    public void Refresh()
    {
        var drivers = Directory.Exists(LongVersionDesc)
            ? Directory.GetFiles(LongVersionDesc).Select(Path.GetFileName).ToArray()
            : [];
        IsInstalled = drivers.Length > 0;
        ShortVersionDesc = string.Join(", ", drivers);
    }
}
