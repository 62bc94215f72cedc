/*
 * Holds one named Context variable: its Type, which is object unless set, its current Value,
 * scope, level and kind. Clone makes a member-wise copy that shares the same Value object.
 */
using VALVINOR.Engine.Enums;

namespace VALVINOR.Engine;

public class ContextVariable
{
    public string Name
    {
        get; internal set;
    }


    public Type Type { get; set; } = typeof(object);

    public string TypeRepresentation => Type.Representation();

    public object? Value { get; set; }

    public int Level { get; set; }

    public bool OnlyForChild { get; set; }

    public string? ScopeName { get; set; }

    public DataElementType VariableType { get; set; }

    internal ContextVariable Clone()
    {
        return (ContextVariable)MemberwiseClone();
    }
}
