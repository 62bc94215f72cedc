using Agent.Core;
using Agent.Properties;
using CommandLine;

namespace Agent.Avalonia
{
    /// <summary>
    /// The command line. An option that is not given keeps the saved setting.
    /// </summary>
    public class ConnectOptions : IConnectionSettings
    {
        [Option("url", HelpText = "The Master server's address.")]
        public string ConnectionUrl { get; set; } = ClientSettings.Default.ConnectionUrl;

        [Option("uid", HelpText = "This Agent's UID.")]
        public string AgentUid { get; set; } = ClientSettings.Default.AgentUid;

        [Option("autoconnect", HelpText = "Connect at start.")]
        public bool AutoConnectOnStartup { get; set; } = ClientSettings.Default.AutoConnectOnStartup;

        [Option("stop-robot-on-rdp-exception", HelpText = "Stop the robot when its RDP session does not open.")]
        public bool StopRobotOnRDPException { get; set; } = ClientSettings.Default.StopRobotOnRDPException;

        [Option("legacy-session-auth", HelpText = "Open RDP sessions with the client that sets the work area.")]
        public bool LegacySessionAuth { get; set; } = ClientSettings.Default.LegacySessionAuth;
    }
}
