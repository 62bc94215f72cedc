using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

using ObsaNex.Helpers.Processes;

using Splat;

namespace PluginInstaller.InstallableExtension;

/// <summary>
///     Installs one extension on this machine, through the process functions registered in Splat.
/// </summary>
public abstract class ExtensionProvider
{
    protected ExtensionProvider(ExtensionTypes type) => Type = type;

    public ExtensionTypes Type { get; }

    /// <summary>
    ///     The program the extension needs (browser, runtime or driver), or null when the machine has none.
    /// </summary>
    public string? ProgramPath => Processes.FindProgram(ProgramNames);

    public virtual bool IsInstalled => ProgramPath != null;

    protected abstract string[] ProgramNames { get; }

    protected static IProcessFunctions Processes => Locator.Current.GetService<IProcessFunctions>()!;

    public abstract Task<InstallationResult> TryInstallExtensionAsync();

    /// <summary>
    ///     The provider of an extension, or null for one that is not supported on this system.
    /// </summary>
    public static ExtensionProvider? GetProvider(ExtensionTypes type) => type switch
    {
        ExtensionTypes.Chrome or ExtensionTypes.Chromium => new ChromiumExtensionProvider(type, "chromium", "chromium", "chromium-browser"),
        ExtensionTypes.Yandex => new ChromiumExtensionProvider(type, "yandex-browser", "yandex-browser", "yandex-browser-stable"),
        ExtensionTypes.Firefox => new FirefoxExtensionProvider(),
        ExtensionTypes.Java => new JavaProvider(),
        ExtensionTypes.SeleniumChrome => new SeleniumDriverProvider(type, "chromedriver"),
        ExtensionTypes.SeleniumFirefox => new SeleniumDriverProvider(type, "geckodriver"),
        ExtensionTypes.SeleniumYandex => new SeleniumDriverProvider(type, "yandexdriver"),
        ExtensionTypes.SeleniumOpera => new SeleniumDriverProvider(type, "operadriver"),
        _ => null,
    };

    protected InstallationResult NotFound() =>
        new(false, string.Format(Resources.UIElements.Extension_ProgramNotFound, string.Join(" / ", ProgramNames)), Type.ToString());

    /// <summary>
    ///     The program's path and the first line it prints for its version.
    /// </summary>
    protected async Task<InstallationResult> ReportProgramAsync(string versionArgument)
    {
        if (ProgramPath is not { } program)
        {
            return NotFound();
        }

        try
        {
            var (_, output) = await Processes.RunAsync(program, versionArgument).ConfigureAwait(false);
            var version = new StringReader(output).ReadLine()?.Trim();
            return new(true, string.Format(Resources.UIElements.Extension_ProgramFound, program, version), Type.ToString());
        }
        catch (Win32Exception ex)
        {
            return new(false, ex.Message, Type.ToString());
        }
    }

    /// <summary>
    ///     Registers the extension with the browser found: writes the native-messaging host manifest where it reads it.
    /// </summary>
    protected Task<InstallationResult> RegisterWithBrowserAsync(string manifestPath, string allowedKey, string allowed)
    {
        if (ProgramPath is not { } browser)
        {
            return Task.FromResult(NotFound());
        }

        try
        {
            NativeHost.WriteManifest(manifestPath, allowedKey, allowed);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Task.FromResult(new InstallationResult(false, ex.Message, Type.ToString()));
        }

        return Task.FromResult(new InstallationResult(true, string.Format(Resources.UIElements.Extension_Registered, browser, manifestPath), Type.ToString()));
    }
}
