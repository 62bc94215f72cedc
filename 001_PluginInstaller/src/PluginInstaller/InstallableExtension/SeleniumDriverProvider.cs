// Selenium drivers: installs nothing (no downloads); finds the browser's driver program on PATH (Debian's chromium-driver
// gives chromedriver) and reports it with the version it prints.
using System.Threading.Tasks;

namespace PluginInstaller.InstallableExtension;

public class SeleniumDriverProvider : ExtensionProvider
{
    private readonly string _driver;

    public SeleniumDriverProvider(ExtensionTypes type, string driver)
        : base(type) => _driver = driver;

    /// <summary>
    ///     The driver program's file name.
    /// </summary>
    public string Driver => _driver;

    protected override string[] ProgramNames => [_driver];

    public override Task<InstallationResult> TryInstallExtensionAsync() => ReportProgramAsync("--version");
}
