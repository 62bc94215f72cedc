/*
 * Rewrites a type's ToString text into angle-bracket generic form. Any non-null value is converted
 * through its ToString, and null yields UnsetValue.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia.Data.Converters;

namespace Studio.Data.Converters;

public sealed class GenericTypeNameConverter : IValueConverter
{
    /// <summary>
    /// A single pass replaces only bracket groups with no brackets inside them.
    /// List`1[System.Int32] becomes List&lt;System.Int32&gt;, but
    /// Dictionary`2[System.String,List`1[System.Int32]] becomes
    /// Dictionary`2[System.String,List&lt;System.Int32&gt;].
    /// </summary>
    private static readonly Lazy<Regex> _regex = new(() => new Regex("`\\d+\\[([^\\[\\]]+?)\\]", RegexOptions.Compiled));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var typeName = value?.ToString();

        if (typeName is not null)
        {
            return _regex.Value.Replace(typeName, "<$1>");
        }

        return Avalonia.AvaloniaProperty.UnsetValue;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
