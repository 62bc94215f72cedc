using System.Runtime.Versioning;
using System.Text;

namespace VALVINOR.Diagnostic
{
    [SupportedOSPlatform("linux")]
    public sealed class LinuxDiagnosticsCollector : DiagnosticsCollector
    {
        private static readonly string[] _systemFiles =
        {
            "/etc/os-release", "/proc/version", "/proc/cpuinfo", "/proc/meminfo", "/proc/mounts"
        };

        /// <summary>The variables the desktop session and accessibility depend on.</summary>
        private static readonly string[] _variables =
        {
            "DISPLAY", "WAYLAND_DISPLAY", "XDG_SESSION_TYPE", "XDG_CURRENT_DESKTOP", "DESKTOP_SESSION",
            "DBUS_SESSION_BUS_ADDRESS", "GTK_MODULES", "QT_ACCESSIBILITY", "NO_AT_BRIDGE", "LANG"
        };

        protected override void AppendSystemFacts(StringBuilder facts)
        {
            foreach (var name in _variables)
            {
                facts.AppendLine($"{name}={Environment.GetEnvironmentVariable(name)}");
            }
        }

        protected override void CopySystemFiles(string tempFolder)
        {
            foreach (var file in _systemFiles)
            {
                try
                {
                    File.WriteAllText(Path.Combine(tempFolder, file.Trim('/').Replace('/', '_') + ".txt"), File.ReadAllText(file));
                }
                catch (Exception)
                {
                    // A file this system lacks or denies is left out.
                }
            }
        }
    }
}
