using VALVINOR.Logic;

namespace VALVINOR.Engine.Preprocessing.Errors
{
    /// <summary>
    /// Error tied to one script parameter rather than to a step.
    /// </summary>
    public class ScriptParamsError: AbstractScriptError
    {
        /// <summary>
        /// Parameter that causes the error
        /// </summary>
        public Parameter ScriptParameter { get; internal set; }

        /// <summary>
        /// True if the error is in the parameter name
        /// </summary>
        public bool IsNameError { get; internal set; }
    }
}
