using System.Globalization;
using Avalonia.Data.Converters;
using NuGet.Versioning;

namespace Studio.Converters;

/// <summary>A dependency's version range as NuGet writes it, e.g. " (>= 1.0.0)", after the package's id.</summary>
public sealed class VersionRangeToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is VersionRange range ? " " + range.PrettyPrint() : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
