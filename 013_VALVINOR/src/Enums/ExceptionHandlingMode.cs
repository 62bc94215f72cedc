namespace VALVINOR.Enums;

/// <summary>
/// What a step does when its activity throws.
/// </summary>
public enum ExceptionHandlingMode
{
    Default,
    Retry
}
