// Firefox (firefox-esr) on Linux: finds the browser on PATH and registers the product's browser extension with it in the
// user's profile, as a native-messaging host manifest in ~/.mozilla/native-messaging-hosts/, the folder Firefox reads per
// user. Installed = browser found and manifest present. The extension and its host program are not in the repository.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PluginInstaller.InstallableExtension;

public class FirefoxExtensionProvider : ExtensionProvider
{
    /// <summary>The id the product's Firefox add-on has (the host accepts only this add-on).</summary>
    public const string ExtensionId = "webhost@evvivio";

    public FirefoxExtensionProvider()
        : base(ExtensionTypes.Firefox)
    {
    }

    public string ManifestPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), ".mozilla", "native-messaging-hosts", NativeHost.Name + ".json");

    public override bool IsInstalled => base.IsInstalled && File.Exists(ManifestPath);

    protected override string[] ProgramNames => ["firefox", "firefox-esr"];

    public override Task<InstallationResult> TryInstallExtensionAsync() =>
        RegisterWithBrowserAsync(ManifestPath, "allowed_extensions", ExtensionId);
}
