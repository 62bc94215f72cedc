/*
 * Decodes a base64 string from a binding into an Avalonia Bitmap by reading the decoded bytes
 * through a memory stream. A null or non-string value yields UnsetValue.
 */
using System;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;

namespace Studio.Data.Converters;

public sealed class Base64ToBitmapConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string str)
        {
            // Text that is not valid base64 throws FormatException here rather than yielding
            // UnsetValue.
            byte[] imageBytes = System.Convert.FromBase64String(str);
            return new Bitmap(new MemoryStream(imageBytes));
        }

        return AvaloniaProperty.UnsetValue;
    }

    object IValueConverter.ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
