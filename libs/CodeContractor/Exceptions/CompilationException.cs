namespace CodeContractor.Exceptions;

/// <summary>
/// Thrown when source does not compile; Errors holds every compiler error.
/// </summary>
public class CompilationException : Exception
{
    public CompilationException(IReadOnlyCollection<CompilationError> errors)
        : base("Compilation failed:" + Environment.NewLine + string.Join(Environment.NewLine, errors))
    {
        Errors = errors;
    }

    public IReadOnlyCollection<CompilationError> Errors { get; }
}
