using System;
using System.Globalization;
using Avalonia.Data.Converters;
using PluginInstaller.InstallableExtension;

namespace Studio.Converters;

/// <summary>
/// The browser name of an extension type, e.g. SeleniumChrome gives "Chrome".
/// </summary>
public sealed class PluginNameConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is ExtensionTypes type ? type.ToString().Replace("Selenium", string.Empty) : value?.ToString();

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
