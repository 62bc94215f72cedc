using System.Reflection;
using System.Resources;

namespace VALVINOR.Core.Attributes;

/// <summary>
/// Reads a text by key from the static ResourceManager of a generated resource class. A key
/// the resources don't hold is returned as it is.
/// </summary>
internal static class LocalizedText
{
    public static string Get(Type resourceType, string key)
    {
        if (resourceType is null || string.IsNullOrEmpty(key))
            return key;

        var managerProperty = resourceType.GetProperty("ResourceManager",
            BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        var manager = managerProperty?.GetValue(null) as ResourceManager;
        var cultureProperty = resourceType.GetProperty("Culture",
            BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        var culture = cultureProperty?.GetValue(null) as System.Globalization.CultureInfo;

        return manager?.GetString(key, culture) ?? key;
    }

    public static string[] Get(Type resourceType, string[] keys)
    {
        return (keys ?? Array.Empty<string>()).Select(key => Get(resourceType, key)).ToArray();
    }
}
