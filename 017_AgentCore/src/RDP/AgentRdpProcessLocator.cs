using System;
using System.IO;
using System.Runtime.InteropServices;
using Agent.Rdp;
using Agent.Rdp.FreeRdp;

namespace Agent.Core.RDP;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class AgentFreeRdpClientLocator: IFreeRdpClientLocator
{
    public string GetRdpClientExecutablePath()
    {
       // The attribute only informs analyzers. This check is what enforces Windows at run time.
       if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();
        // Resolved from the application base directory, not the working directory.
        string agentPath = Path.Join(AppContext.BaseDirectory, "FreeRdpClient", "FreeRdpClient.exe");
        // Fails fast with the missing path, instead of failing later when the process is started.
        if (!File.Exists(agentPath))
            throw new FileNotFoundException("Unable to find FreeRdpClient executable.", agentPath);
        return agentPath;
    }
}


[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class AgentWFreeRdpLocator: IWFreeRdpLocator
{
    public string GetRdpClientExecutablePath()
    {
       if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();
        // Same rule as above, for the wfreerdp subfolder.
        string agentPath = Path.Join(AppContext.BaseDirectory, "wfreerdp", "wfreerdp.exe");
        if (!File.Exists(agentPath))
            throw new FileNotFoundException("Unable to find wfreerdp executable.", agentPath);
        return agentPath;
    }
}
