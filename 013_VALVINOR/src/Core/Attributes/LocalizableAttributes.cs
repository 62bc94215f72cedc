using VALVINOR.Properties;

namespace VALVINOR.Core.Attributes;

// Texts given by a resource key. The key is looked up, when the text is read, in the static
// ResourceManager of the resource class named by type (VALVINOR's LocalizedStrings by default).

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
public class LocalizableScreenNameAttribute : ScreenName
{
    public LocalizableScreenNameAttribute(string key, Type type = null)
        : base(key)
    {
        Key = key;
        Type = type ?? typeof(LocalizedStrings);
    }

    public string Key { get; }

    public Type Type { get; }

    public override string Value => LocalizedText.Get(Type, Key);
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
public class LocalizableDescriptionAttribute : Description
{
    public LocalizableDescriptionAttribute(string key, Type type = null)
        : base(key)
    {
        Key = key;
        Type = type ?? typeof(LocalizedStrings);
    }

    public string Key { get; }

    public Type Type { get; }

    public override string Value => LocalizedText.Get(Type, Key);
}

/// <summary>
/// A class-level text given by a resource key.
/// </summary>
public abstract class LocalizableTextAttribute : Attribute
{
    protected LocalizableTextAttribute(string key, Type type)
    {
        Key = key;
        Type = type ?? typeof(LocalizedStrings);
    }

    public string Key { get; }

    public Type Type { get; }

    public string Value => LocalizedText.Get(Type, Key);
}

/// <summary>
/// Text that shows what a step of the activity does.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LocalizableRepresentationAttribute : LocalizableTextAttribute
{
    public LocalizableRepresentationAttribute(string key, Type type = null)
        : base(key, type)
    {
    }
}

/// <summary>
/// Folder of the activity in the activity panel; levels are separated by '/'.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LocalizablePathAttribute : LocalizableTextAttribute
{
    public LocalizablePathAttribute(string key, Type type = null)
        : base(key, type)
    {
    }
}

/// <summary>
/// Class-level texts given by resource keys, one per option, in option index order.
/// </summary>
public abstract class LocalizableTextListAttribute : Attribute
{
    protected LocalizableTextListAttribute(Type type, string[] keys)
    {
        Type = type ?? typeof(LocalizedStrings);
        Keys = keys ?? Array.Empty<string>();
    }

    public string[] Keys { get; }

    public Type Type { get; }

    public string[] Value => LocalizedText.Get(Type, Keys);
}

/// <summary>
/// Names of the activity's options, in option index order.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LocalizableOptionListAttribute : LocalizableTextListAttribute
{
    public LocalizableOptionListAttribute(params string[] keys)
        : this(typeof(LocalizedStrings), keys)
    {
    }

    public LocalizableOptionListAttribute(Type type, params string[] keys)
        : base(type, keys)
    {
    }
}

/// <summary>
/// Descriptions of the activity's options, in option index order.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LocalizableOptionsDescriptionsAttribute : LocalizableTextListAttribute
{
    public LocalizableOptionsDescriptionsAttribute(params string[] keys)
        : this(typeof(LocalizedStrings), keys)
    {
    }

    public LocalizableOptionsDescriptionsAttribute(Type type, params string[] keys)
        : base(type, keys)
    {
    }
}
