using System.Runtime.Versioning;
using System.Text;

namespace VALVINOR.Diagnostic
{
    [SupportedOSPlatform("windows")]
    public sealed class WindowsDiagnosticsCollector : DiagnosticsCollector
    {
        protected override void AppendSystemFacts(StringBuilder facts)
        {
            facts.AppendLine($"System folder: {Environment.SystemDirectory}");
            facts.AppendLine($"Interactive: {Environment.UserInteractive}");
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady))
            {
                facts.AppendLine($"Drive {drive.Name}: {drive.DriveFormat}, {drive.AvailableFreeSpace} of {drive.TotalSize} bytes free");
            }
        }
    }
}
