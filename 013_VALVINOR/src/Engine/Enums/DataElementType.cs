namespace VALVINOR.Engine.Enums;

/// <summary>
/// Kind of a context variable.
/// </summary>
public enum DataElementType
{
    Variable,
    Parameter
}
