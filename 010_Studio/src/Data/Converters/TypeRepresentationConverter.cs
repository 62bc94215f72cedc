/*
 * Formats a Type through its Representation extension for display. Non-Type values, null included,
 * return DoNothing, so the target keeps its current value.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using VALVINOR;
using System;
using System.Globalization;

namespace Studio.Data.Converters;

sealed class TypeRepresentationConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not Type valueType)
        {
            return BindingOperations.DoNothing;
        }

        return valueType.Representation();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
