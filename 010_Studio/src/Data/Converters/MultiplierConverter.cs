/*
 * Scales a bound number by the converter parameter and divides it back on the reverse path. Both
 * are read as doubles with the binding culture.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace Studio.Data.Converters
{
    public sealed class MultiplierConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var doubleValue = System.Convert.ToDouble(value, culture);
            var paramValue = System.Convert.ToDouble(parameter, culture);

            return doubleValue * paramValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var doubleValue = System.Convert.ToDouble(value, culture);
            var paramValue = System.Convert.ToDouble(parameter, culture);

            // Reverses Convert: value 30 with parameter 1.5 gives 20. A zero parameter gives
            // Infinity or NaN, since this is double division.
            return doubleValue / paramValue;
        }
    }
}
