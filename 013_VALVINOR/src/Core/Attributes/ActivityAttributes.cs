using System.Reflection;
using VALVINOR.Enums;

namespace VALVINOR.Core.Attributes;

// Attributes of activity classes, read by Activity.

/// <summary>
/// Icon of the activity: a resource embedded in the assembly of Type under ResourceName
/// (.svg gives an SVG icon, anything else a bitmap).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ImageAttribute : Attribute
{
    public ImageAttribute(Type type, string resourceName)
    {
        Type = type;
        ResourceName = resourceName;
    }

    public Type Type { get; }

    public string ResourceName { get; }

    public ImageKind Kind => ResourceName?.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) == true
        ? ImageKind.Svg
        : ImageKind.Bitmap;

    /// <summary>
    /// The resource's bytes, or null when the assembly holds no such resource.
    /// </summary>
    public byte[] GetData()
    {
        using var stream = Type?.Assembly.GetManifestResourceStream(ResourceName);
        if (stream is null)
            return null;

        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }
}

/// <summary>
/// Sort position of the activity at each level of its path, the last number being its place
/// inside its folder.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class PathIndexAttribute : Attribute
{
    public PathIndexAttribute(params int[] value)
    {
        Value = value ?? Array.Empty<int>();
    }

    public int[] Value { get; }
}

[AttributeUsage(AttributeTargets.Class)]
public class PlatformCompatibilityAttribute : Attribute
{
    public PlatformCompatibilityAttribute(params PlatformCompatibilityTypes[] value)
    {
        Value = value ?? Array.Empty<PlatformCompatibilityTypes>();
    }

    public PlatformCompatibilityTypes[] Value { get; }
}

/// <summary>
/// Whether a step of the activity holds child steps; with types, only steps of those
/// activities may be its children.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class CanHasChildsAttribute : Attribute
{
    public CanHasChildsAttribute()
        : this(true)
    {
    }

    public CanHasChildsAttribute(bool value)
    {
        Value = value;
        Types = Array.Empty<Type>();
    }

    public CanHasChildsAttribute(params Type[] types)
    {
        Value = true;
        Types = types ?? Array.Empty<Type>();
    }

    public bool Value { get; }

    public Type[] Types { get; }
}

/// <summary>
/// Child steps created with every new step of the activity (If gets IfTrue and IfFalse).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ChildsAttribute : Attribute
{
    public ChildsAttribute(params Type[] value)
    {
        Value = value ?? Array.Empty<Type>();
    }

    public Type[] Value { get; }
}

/// <summary>
/// The only activities a step of this activity may be placed in.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class OnlyForParentsAttribute : Attribute
{
    public OnlyForParentsAttribute(params Type[] value)
    {
        Value = value ?? Array.Empty<Type>();
    }

    public Type[] Value { get; }
}

[AttributeUsage(AttributeTargets.Class)]
public class AllowedPrecedingSiblingsAttribute : Attribute
{
    public AllowedPrecedingSiblingsAttribute(params Type[] value)
    {
        Value = value ?? Array.Empty<Type>();
    }

    public Type[] Value { get; }
}

[AttributeUsage(AttributeTargets.Class)]
public class AllowedSubsequentSiblingsAttribute : Attribute
{
    public AllowedSubsequentSiblingsAttribute(params Type[] value)
    {
        Value = value ?? Array.Empty<Type>();
    }

    public Type[] Value { get; }
}

[AttributeUsage(AttributeTargets.Class)]
public class DisplayAsTreeAttribute : Attribute
{
    public DisplayAsTreeAttribute(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// A step the user does not add, move or delete by hand (the parts of If, TryCatch, ...).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class NotForUserAttribute : Attribute
{
    public NotForUserAttribute(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// A step of the activity has no exception handling mode (no retry).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DisallowExceptionHandlingAttribute : Attribute
{
    public DisallowExceptionHandlingAttribute(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

[AttributeUsage(AttributeTargets.Class)]
public class IsLoopAttribute : Attribute
{
    public IsLoopAttribute(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// The activity is offered for files of these extensions, which fill the named property.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SuggestedForFileTypesAttribute : Attribute
{
    public SuggestedForFileTypesAttribute(string propertyName, params string[] fileTypes)
    {
        PropertyName = propertyName;
        FileTypes = fileTypes ?? Array.Empty<string>();
    }

    public string PropertyName { get; }

    public string[] FileTypes { get; }

    public int Priority { get; set; }
}

/// <summary>
/// A category name for an activity or property.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public class CategoryAttribute : Attribute
{
    public CategoryAttribute(string value)
    {
        Value = value;
    }

    public string Value { get; }
}
