namespace VALVINOR.Core.Base;

/// <summary>
/// State of a TryFix block between its passes.
/// </summary>
internal enum TryFixState
{
    Starting,
    Trying,
    Fixing,
    Retry,
    Stop
}
