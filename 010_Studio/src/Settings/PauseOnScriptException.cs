namespace VALVINOR.Engine.Enums;

/// <summary>
/// Whether a debug run stops at a script exception (a Studio setting).
/// </summary>
public enum PauseOnScriptExceptionMode
{
    Disabled,
    Unhandled,
    All
}

/// <summary>
/// What the Studio does with the exception once the run has stopped on it.
/// </summary>
public enum PauseOnScriptExceptionHandlingMode
{
    Ask,
    Continue,
    Stop
}
