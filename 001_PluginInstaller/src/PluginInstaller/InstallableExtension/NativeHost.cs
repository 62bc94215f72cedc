using System;
using System.IO;
using System.Text.Json;

namespace PluginInstaller.InstallableExtension;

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
