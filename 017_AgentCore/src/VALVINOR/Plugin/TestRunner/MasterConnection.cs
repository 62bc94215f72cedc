using VALVINOR.Master;

namespace VALVINOR.Plugin.TestRunner
{
    /// <summary>
    /// The Agent's current link to the Master, for code that runs inside the Agent; null while
    /// disconnected.
    /// </summary>
    public static class MasterConnection
    {
        public static AgentConnection GlobalConnection { get; set; }
    }
}
