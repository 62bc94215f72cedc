namespace VALVINOR.Core;

/// <summary>
/// A C# expression held by a property value.
/// </summary>
public interface IScriptExpression
{
    string? Expression { get; }
}

/// <summary>
/// A property value that holds several expressions (the arguments of a nested script).
/// </summary>
public interface IScriptExpressionContainer
{
    IEnumerable<IScriptExpression> Expressions { get; }
}
