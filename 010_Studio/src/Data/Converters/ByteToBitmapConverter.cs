/*
 * Converts a byte array into a Bitmap and keeps one decoded bitmap per array, so rebinding the
 * same array does not decode it again. Any other value yields UnsetValue.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;

namespace Studio.Data.Converters;

public sealed class ByteToBitmapConverter : IValueConverter
{
    /// <summary>
    /// Arrays compare by reference, so an equal copy of the same bytes gets its own bitmap. Nothing
    /// in this class removes entries.
    /// </summary>
    private static readonly ConcurrentDictionary<byte[], Bitmap> _cache = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is byte[] imageBytes)
        {
            return _cache.GetOrAdd(imageBytes, static bytes => new Bitmap(new MemoryStream(bytes)));
        }

        return AvaloniaProperty.UnsetValue;
    }

    object IValueConverter.ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
