using VALVINOR.Logic;

namespace VALVINOR.Engine;

/// <summary>
/// An exception raised while a script ran, with the step and script file it came from.
/// </summary>
public class ScriptExceptionInfo
{
    public ScriptExceptionInfo(Exception exception, AbstractStep? step = null, string? scriptPath = null)
    {
        Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        Step = step;
        ScriptPath = scriptPath;
    }

    public Exception Exception { get; }

    /// <summary>
    /// The step that failed; null for errors outside any step (loading, parameters).
    /// </summary>
    public AbstractStep? Step { get; }

    public string? ScriptPath { get; }

    /// <summary>
    /// "file: #index title", or whichever parts are known.
    /// </summary>
    public override string ToString()
    {
        var place = Step is null ? null : $"#{Step.GlobalIndex} {Step.Title}";
        if (string.IsNullOrEmpty(ScriptPath))
        {
            return place ?? Exception.Message;
        }

        return place is null ? ScriptPath : $"{ScriptPath}: {place}";
    }
}
