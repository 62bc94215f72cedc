using System;
using Agent.Core.SerializationTypes;

namespace VALVINOR.Master
{
    /// <summary>
    /// The Master's request to run a robot: the script archive (or a script path on this machine,
    /// which takes priority), the entry script inside it, the parameters as JSON and the run's
    /// input parameters.
    /// </summary>
    public class StartRobotEventArgs : EventArgs
    {
        public byte[] FileBytes { get; set; }
        public string PathScriptFile { get; set; }
        public string EntryPoint { get; set; }
        public string Parameters { get; set; }
        public ParamsForSend InputParams { get; set; }
    }
}
