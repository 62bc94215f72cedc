// Chromium-family browsers (Chromium for Chrome, Yandex Browser) on Linux: finds the browser on PATH and registers the
// product's browser extension with it in the user's profile, as a native-messaging host manifest in
// <config>/<browser>/NativeMessagingHosts/, the folder the browser reads per user. Installed = browser found and manifest
// present. The extension itself and its host program are not in the repository: the manifest names them.
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace PluginInstaller.InstallableExtension;

public class ChromiumExtensionProvider : ExtensionProvider
{
    /// <summary>The id the product's Chromium extension has (the host accepts only this origin).</summary>
    public const string ExtensionId = "hnmgmkodbplgmkdnljjfjcnhefldmbkf";

    private readonly string _configFolder;
    private readonly string[] _programNames;

    public ChromiumExtensionProvider(ExtensionTypes type, string configFolder, params string[] programNames)
        : base(type)
    {
        _configFolder = configFolder;
        _programNames = programNames;
    }

    public string ManifestPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), _configFolder, "NativeMessagingHosts", NativeHost.Name + ".json");

    public override bool IsInstalled => base.IsInstalled && File.Exists(ManifestPath);

    protected override string[] ProgramNames => _programNames;

    public override Task<InstallationResult> TryInstallExtensionAsync()
    {
        if (ProgramPath is null)
        {
            return Task.FromResult(NotFound());
        }

        NativeHost.WriteManifest(ManifestPath, "allowed_origins", $"chrome-extension://{ExtensionId}/");
        return Task.FromResult(new InstallationResult(true, string.Format(Resources.UIElements.Extension_Registered, ProgramPath, ManifestPath), Type.ToString()));
    }
}

/// <summary>
///     The native-messaging host that the browser extensions start: the web host program beside the installer.
/// </summary>
internal static class NativeHost
{
    public const string Name = "com.evvivio.webhost";

    public static void WriteManifest(string path, string allowedKey, string allowed)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var manifest = new System.Collections.Generic.Dictionary<string, object>
        {
            ["name"] = Name,
            ["description"] = "EVVIVIO web host",
            ["path"] = Path.Combine(AppContext.BaseDirectory, "WebHost"),
            ["type"] = "stdio",
            [allowedKey] = new[] { allowed },
        };
        File.WriteAllText(path, JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = true }));
    }
}
