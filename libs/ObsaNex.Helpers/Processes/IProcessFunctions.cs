namespace ObsaNex.Helpers.Processes;

/// <summary>
/// Finds programs on this machine and runs them.
/// </summary>
public interface IProcessFunctions
{
    /// <summary>
    /// The full path of the first of <paramref name="names"/> found in the folders of PATH, or null.
    /// </summary>
    string? FindProgram(params string[] names);

    /// <summary>
    /// Runs a program to its end and gives its exit code and its output (stdout, then stderr).
    /// </summary>
    Task<(int ExitCode, string Output)> RunAsync(string fileName, params string[] arguments);
}
