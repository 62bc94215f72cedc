using VALVINOR.Engine;

namespace VALVINOR.Core.ScriptEnvironment
{
    /// <summary>
    /// Reads whether a script is running and in which mode.
    /// </summary>
    public interface IRunModeGetter
    {
        bool IsRun { get; }

        RunMode RunMode { get; }
    }

    /// <summary>
    /// Written by the execution manager when a run starts and ends.
    /// </summary>
    public interface IRunModeSetter
    {
        bool IsRun { set; }

        RunMode RunMode { set; }
    }
}
