using System.Collections.Immutable;
using VALVINOR.Enums;

namespace VALVINOR.Core.Attributes;

// Attributes of activity properties. Property.ReadAttr looks them up by these type names, so they
// carry no "Attribute" suffix; each boolean one holds its flag in Value.

/// <summary>
/// Name of a property (or activity) shown to the user.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
public class ScreenName : Attribute
{
    private readonly string _value;

    public ScreenName(string value)
    {
        _value = value;
    }

    public virtual string Value => _value;
}

/// <summary>
/// Description of a property (or activity) shown to the user.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
public class Description : Attribute
{
    private readonly string _value;

    public Description(string value)
    {
        _value = value;
    }

    public virtual string Value => _value;
}

/// <summary>
/// The property must have a value before the step runs.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsRequired : Attribute
{
    public IsRequired(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// The property is an out-value written into the context after the activity ran. With
/// createDynamic the variable is created for the step's children only (a loop index, an
/// iterator).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsOut : Attribute
{
    public IsOut(bool isOut = true, bool createDynamic = false)
    {
        Value = isOut;
        OnlyForChild = createDynamic;
    }

    public bool Value { get; }

    public bool OnlyForChild { get; }
}

/// <summary>
/// The options of the activity for which the property is shown.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class Options : Attribute
{
    public Options(params int[] value)
    {
        Value = value ?? Array.Empty<int>();
    }

    public int[] Value { get; }
}

[AttributeUsage(AttributeTargets.Property)]
public class IsDateTimeChooser : Attribute
{
    public IsDateTimeChooser(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// The property is a path picked with a file or folder dialog.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsFilePathChooser : Attribute
{
    public IsFilePathChooser()
        : this(FileType.File, true)
    {
    }

    public IsFilePathChooser(bool value)
        : this(FileType.File, value)
    {
    }

    public IsFilePathChooser(FileType type)
        : this(type, true)
    {
    }

    public IsFilePathChooser(FileType type, bool value)
    {
        Type = type;
        Value = value;
    }

    public bool Value { get; }

    public FileType Type { get; }

    public ImmutableArray<string> FilePathChooserFileExtensions { get; } = ImmutableArray<string>.Empty;
}

[AttributeUsage(AttributeTargets.Property)]
public class IsStepIDChooser : Attribute
{
    public IsStepIDChooser(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

[AttributeUsage(AttributeTargets.Property)]
public class IsImageChooser : Attribute
{
    public IsImageChooser(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

[AttributeUsage(AttributeTargets.Property)]
public class IsCodeEditor : Attribute
{
    public IsCodeEditor(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// The type of the property is taken from the value of another property of the activity.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsDynamicType : Attribute
{
    public IsDynamicType(string dynamicTypeSource)
    {
        Value = true;
        DynamicTypeSource = dynamicTypeSource;
    }

    public bool Value { get; }

    public string DynamicTypeSource { get; }
}

/// <summary>
/// The property refers to another activity, named by Link.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsLinkSelector : Attribute
{
    public IsLinkSelector(string link)
    {
        Value = true;
        Link = link;
    }

    public bool Value { get; }

    public string Link { get; }
}

/// <summary>
/// The property holds the id of the step a go-to jumps to.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsGoToTargetSelector : Attribute
{
    public IsGoToTargetSelector(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// The out-value can be disposed when the script or the project ends (the step's AutoCloseMode).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsClosableAfterWork : Attribute
{
    public IsClosableAfterWork(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// A [Flags] enum property edited as a list of checkable options.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IsMultipleEnumOptionsPickerAttribute : Attribute
{
    public IsMultipleEnumOptionsPickerAttribute(bool value = true)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// The visual provider that selects the element for the property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class VisualProviderAttribute : Attribute
{
    public VisualProviderAttribute(Type visualProviderType)
    {
        VisualProviderType = visualProviderType;
    }

    public Type VisualProviderType { get; }

    public ElementSelectorOptions SelectorOptions { get; set; }
}

/// <summary>
/// A converter that gives the visual provider for the property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class VisualProviderConverterAttribute : Attribute
{
    public VisualProviderConverterAttribute(Type converterType)
    {
        ConverterType = converterType;
    }

    public Type ConverterType { get; }

    public ElementSelectorOptions SelectorOptions { get; set; }
}

/// <summary>
/// The recorder or picker that fills the property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PickerModeAttribute : Attribute
{
    public PickerModeAttribute(Recorder.RecorderOrPickerMode value)
    {
        Value = value;
    }

    public Recorder.RecorderOrPickerMode Value { get; }

    public bool RootElementOnly { get; set; }
}

/// <summary>
/// A converter that gives the recorder or picker mode for the property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PickerModeConverterAttribute : Attribute
{
    public PickerModeConverterAttribute(Type value)
    {
        Value = value;
    }

    public Type Value { get; }

    public bool RootElementOnly { get; set; }
}
