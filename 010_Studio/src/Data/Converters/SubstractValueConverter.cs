/*
 * Subtracts the second bound double from the first, so 100 and 30 give 70. Any other input leaves
 * the target unset. Values are indexed directly, so at least two bound values are expected.
 */
using Avalonia;
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Studio.Data.Converters;

public sealed class SubstractValueConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values[0] is double doubleValue)
        {
            if(values[1] is double secondDoubleValue)
            {
                return doubleValue - secondDoubleValue;
            }
        }

        return AvaloniaProperty.UnsetValue;
    }

    public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
