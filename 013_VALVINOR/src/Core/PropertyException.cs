namespace VALVINOR.Core;

/// <summary>
/// An activity property holds a value the activity cannot work with.
/// </summary>
public class PropertyException : Exception
{
    public PropertyException(string propertyName, string message)
        : base(message)
    {
        PropertyName = propertyName;
    }

    /// <summary>
    /// Name of the activity property at fault.
    /// </summary>
    public string PropertyName { get; }

    /// <summary>
    /// Throws when the value of the named property is null.
    /// </summary>
    public static void ThrowIfNull(object value, string propertyName)
    {
        if (value is null)
            throw new PropertyException(propertyName, $"The property '{propertyName}' has no value.");
    }
}
