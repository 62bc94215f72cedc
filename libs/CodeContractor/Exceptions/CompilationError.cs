namespace CodeContractor.Exceptions;

/// <summary>
/// One compiler error: its id (CS....), text and 1-based position in the compiled source.
/// </summary>
public class CompilationError
{
    public CompilationError(string id, string message, int line, int column)
    {
        Id = id;
        Message = message;
        Line = line;
        Column = column;
    }

    public string Id { get; }

    public string Message { get; }

    public int Line { get; }

    public int Column { get; }

    public override string ToString() => $"({Line},{Column}): error {Id}: {Message}";
}
