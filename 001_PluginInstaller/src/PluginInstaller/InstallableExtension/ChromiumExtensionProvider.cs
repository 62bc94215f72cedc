// Chromium-family browsers (Chromium for Chrome, Yandex Browser) on Linux: finds the browser on PATH and registers the
// product's browser extension with it in the user's profile, as a native-messaging host manifest in
// <config>/<browser>/NativeMessagingHosts/, the folder the browser reads per user. Installed = browser found and manifest
// present. The extension itself and its host program are not in the repository: the manifest names them.
using System;
using System.IO;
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

    public override Task<InstallationResult> TryInstallExtensionAsync() =>
        RegisterWithBrowserAsync(ManifestPath, "allowed_origins", $"chrome-extension://{ExtensionId}/");
}
