namespace VALVINOR.Core;

/// <summary>
/// Severity of a script preprocessing error.
/// </summary>
public enum ExceptionType
{
    Error
}
