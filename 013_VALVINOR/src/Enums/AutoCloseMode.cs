namespace VALVINOR.Enums;

/// <summary>
/// When the disposable out-values of a step are closed.
/// </summary>
public enum AutoCloseMode
{
    None,
    AfterScript,
    AfterProject
}
