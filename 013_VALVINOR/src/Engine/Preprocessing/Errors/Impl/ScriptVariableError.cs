using VALVINOR.Logic;
using VALVINOR.Logic.Params;

namespace VALVINOR.Engine.Preprocessing.Errors.Impl;

/// <summary>
/// Error tied to one script variable, using the base position fields.
/// </summary>
public class ScriptVariableError: AbstractScriptError
{
    /// <summary>
    /// Variable that causes element exception
    /// </summary>
    public Variable ScriptVariable { get; internal set; }

    /// <summary>
    /// True if the error is in the variable name
    /// </summary>
    public bool IsNameError { get; internal set; }
}
