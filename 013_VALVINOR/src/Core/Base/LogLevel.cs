namespace VALVINOR.Core.Base;

/// <summary>
/// Level of a WriteLog message.
/// </summary>
public enum LogLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error,
    Fatal
}
