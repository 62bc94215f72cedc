using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Studio.Converters;

/// <summary>
/// A size in bytes as text in the largest unit that keeps it at least 1, e.g. 1536 gives "1.5 KB".
/// </summary>
public sealed class ByteToReadableStringConverter : IValueConverter
{
    private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not long and not int)
        {
            return value?.ToString();
        }

        double size = System.Convert.ToDouble(value);
        int unit = 0;
        for (; size >= 1024 && unit < Units.Length - 1; unit++)
        {
            size /= 1024;
        }

        return $"{size.ToString(unit == 0 ? "0" : "0.#", culture)} {Units[unit]}";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
