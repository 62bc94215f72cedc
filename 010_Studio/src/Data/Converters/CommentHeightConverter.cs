using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Studio.Settings;

namespace Studio.Data.Converters;

public sealed class CommentHeightConverter : IMultiValueConverter
{
    /// <summary>
    /// Needs a bool then an int (or the comment's text, whose lines are counted), otherwise returns UnsetValue.
    /// Height is lines × 17, capped at CommentsHeigth lines when the comment display is Custom; with a setting of 5,
    /// 3 lines give 51 and 8 lines give 85.
    /// </summary>
    public object Convert(IList<object?>? values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values != null &&
            values.Count == 2 &&
            values[0] is bool isExpanded &&
            (values[1] is string text ? text.Split('\n').Length : values[1]) is int stringLines)
        {
            if (stringLines < ApplicationSettings.Default.CommentsHeigth
                || ApplicationSettings.Default.CommentsDisplayMode != CommentsDisplayMode.Custom)
            {
                return stringLines * 17.0;
            }

            return ApplicationSettings.Default.CommentsHeigth * 17.0;
        }

        return AvaloniaProperty.UnsetValue;
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
