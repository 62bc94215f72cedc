namespace Studio.Views.ProjectScreen.Panels;

/// <summary>Names the property types (by their type names) that a property view edits.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class PropertyViewAttribute : Attribute
{
    public PropertyViewAttribute(string[] typeNames)
    {
        TypeNames = typeNames;
    }

    public string[] TypeNames { get; }
}
