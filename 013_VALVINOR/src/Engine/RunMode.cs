namespace VALVINOR.Engine;

/// <summary>
/// How a script is being run: plainly or under a debugger host (breakpoints, step highlighting).
/// </summary>
public enum RunMode
{
    Run,
    Debug
}
