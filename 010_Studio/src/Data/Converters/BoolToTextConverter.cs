/*
 * Maps a bool to one of two localized strings for a comment step's toggle. True gives the Expand
 * text, while false, null or any non-bool value gives the Collapse text.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Studio.Localization;

namespace Studio.Data.Converters;

public sealed class BoolToTextConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool isExpanded && isExpanded)
        {
            return UIElements.CommentStep_Expand;
        }

        return UIElements.CommentStep_Collapse;
    }

    object IValueConverter.ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
