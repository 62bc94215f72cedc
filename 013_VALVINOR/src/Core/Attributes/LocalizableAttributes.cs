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
/// Text that shows what a step of the activity does.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LocalizableRepresentationAttribute : Attribute
{
    public LocalizableRepresentationAttribute(string key, Type type = null)
    {
        Key = key;
        Type = type ?? typeof(LocalizedStrings);
    }

    public string Key { get; }

    public Type Type { get; }

    public string Value => LocalizedText.Get(Type, Key);
}

/// <summary>
/// Folder of the activity in the activity panel; levels are separated by '/'.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LocalizablePathAttribute : Attribute
{
    public LocalizablePathAttribute(string key, Type type = null)
    {
        Key = key;
        Type = type ?? typeof(LocalizedStrings);
    }

    public string Key { get; }

    public Type Type { get; }

    public string Value => LocalizedText.Get(Type, Key);
}

/// <summary>
/// Names of the activity's options, in option index order.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LocalizableOptionListAttribute : Attribute
{
    public LocalizableOptionListAttribute(params string[] keys)
        : this(typeof(LocalizedStrings), keys)
    {
    }

    public LocalizableOptionListAttribute(Type type, params string[] keys)
    {
        Type = type ?? typeof(LocalizedStrings);
        Keys = keys ?? Array.Empty<string>();
    }

    public string[] Keys { get; }

    public Type Type { get; }

    public string[] Value => LocalizedText.Get(Type, Keys);
}

/// <summary>
/// Descriptions of the activity's options, in option index order.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LocalizableOptionsDescriptionsAttribute : Attribute
{
    public LocalizableOptionsDescriptionsAttribute(params string[] keys)
        : this(typeof(LocalizedStrings), keys)
    {
    }

    public LocalizableOptionsDescriptionsAttribute(Type type, params string[] keys)
    {
        Type = type ?? typeof(LocalizedStrings);
        Keys = keys ?? Array.Empty<string>();
    }

    public string[] Keys { get; }

    public Type Type { get; }

    public string[] Value => LocalizedText.Get(Type, Keys);
}
