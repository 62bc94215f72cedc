using System.Reactive;
using System.Reactive.Linq;
using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;
using ReactiveUI;
using Studio.Assistive;
using Studio.Interactions;

namespace Studio.ViewModels.SettingsScreen;

/// <summary>
/// The web-driver manager: one row per Selenium driver the plug-in installer supports. Install and Update
/// copy the driver its provider finds on this machine (PATH) into the drivers folder; Uninstall deletes it
/// there. Nothing is downloaded.
/// </summary>
public class WebDriverManagerViewModel : ReactiveObject
{
    /// <summary>The drivers folder, beside the program.</summary>
    public static string DefaultDriversDirectory => Path.Combine(AppContext.BaseDirectory, "WebDrivers");

    private ExtensionViewModel? _selectedDriver;

    public WebDriverManagerViewModel(string? driversDirectory = null)
    {
        DriversDirectory = driversDirectory ?? DefaultDriversDirectory;
        WebDrivers = Enum.GetValues<ExtensionTypes>()
            .Where(type => ExtensionProvider.GetProvider(type) is SeleniumDriverProvider)
            .Select(type => new ExtensionViewModel(type))
            .ToList();
        foreach (var driver in WebDrivers)
        {
            driver.IsInstalled = File.Exists(DriverPath(driver));
        }

        SelectedDriver = WebDrivers.FirstOrDefault();

        var isInstalled = this.WhenAnyValue(x => x.SelectedDriver, x => x.SelectedDriver!.IsInstalled,
            (driver, installed) => driver != null && installed);
        Install = ReactiveCommand.CreateFromTask(CopyDriverAsync, isInstalled.Select(installed => !installed));
        Update = ReactiveCommand.CreateFromTask(CopyDriverAsync, isInstalled);
        Uninstall = ReactiveCommand.Create(() =>
        {
            File.Delete(DriverPath(SelectedDriver!));
            SelectedDriver!.IsInstalled = false;
        }, isInstalled);
        OpenDir = ReactiveCommand.Create(() =>
        {
            Directory.CreateDirectory(DriversDirectory);
            KnowledgeBaseManager.OpenInBrowser(DriversDirectory);
        });

        foreach (var command in new[] { Install, Update, Uninstall, OpenDir })
        {
            command.ThrownExceptions.SelectMany(MessageInteractions.Error.Handle).Subscribe();
        }
    }

    public string DriversDirectory { get; }

    public IReadOnlyList<ExtensionViewModel> WebDrivers { get; }

    public ExtensionViewModel? SelectedDriver { get => _selectedDriver; set => this.RaiseAndSetIfChanged(ref _selectedDriver, value); }

    public ReactiveCommand<Unit, Unit> Install { get; }
    public ReactiveCommand<Unit, Unit> Update { get; }
    public ReactiveCommand<Unit, Unit> Uninstall { get; }
    public ReactiveCommand<Unit, Unit> OpenDir { get; }

    public Interaction<InstallationResult, Unit> ShowMessageInteraction { get; } = new();

    /// <summary>Where the driver of a row lives once installed.</summary>
    public string DriverPath(ExtensionViewModel driver) =>
        Path.Combine(DriversDirectory, ((SeleniumDriverProvider)driver.ExtensionProvider!).Driver);

    /// <summary>
    /// The provider reports the driver it finds on this machine; a found one is copied into the folder.
    /// </summary>
    private async Task CopyDriverAsync()
    {
        var driver = SelectedDriver!;
        var result = await driver.ExtensionProvider!.TryInstallExtensionAsync();
        if (result.IsInstalled)
        {
            Directory.CreateDirectory(DriversDirectory);
            File.Copy(driver.ExtensionProvider.ProgramPath!, DriverPath(driver), overwrite: true);
            driver.IsInstalled = true;
        }

        await ShowMessageInteraction.Handle(result);
    }
}
