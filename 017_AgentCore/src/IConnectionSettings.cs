namespace Agent.Core
{
    /// <summary>
    /// The Agent's connection settings: the Master's address and this Agent's UID, whether to
    /// connect at start, and the RDP choices a run follows.
    /// </summary>
    public interface IConnectionSettings
    {
        string ConnectionUrl { get; set; }
        string AgentUid { get; set; }
        bool AutoConnectOnStartup { get; set; }

        /// <summary>
        /// When true, a failed RDP open stops the robot.
        /// </summary>
        bool StopRobotOnRDPException { get; }

        /// <summary>
        /// Selects the RDP client kind that sets the session's work area.
        /// </summary>
        bool LegacySessionAuth { get; }
    }
}
