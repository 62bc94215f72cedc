/*
 * Reports whether every bound value equals the first one, using the optional comparer.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Studio.Data.Converters;

public sealed class ObjectEqualityConverter : IMultiValueConverter
{
    public IEqualityComparer? Comparer { get; set; }

    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // With fewer than two values there is nothing to compare, so the result is false rather
        // than true.
        if (values.Count < 2)
        {
            return false;
        }

        // Without a Comparer, the default object comparer calls each value's own Equals.
        IEqualityComparer comparer = Comparer ?? EqualityComparer<object>.Default;

        object? firstValue = values[0];
        for (int i = 1; i < values.Count; i++)
        {
            if (!comparer.Equals(firstValue, values[i]))
            {
                return false;
            }
        }

        return true;
    }
}
