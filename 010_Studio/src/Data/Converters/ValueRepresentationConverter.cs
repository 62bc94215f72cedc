/*
 * Shows a string value for display, shortening long strings in short display mode. Otherwise it
 * falls back to the converter parameter, then to a localized empty-value text.
 */
using Avalonia.Data.Converters;
using Studio.Localization;
using System;
using System.Globalization;

namespace Studio.Data.Converters
{
    public sealed class ValueRepresentationConverter : IValueConverter
    {
        private const int MaxStringLength = 40;

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var valueString = value as string;
            if(!string.IsNullOrEmpty(valueString))
            {
                if(Settings.ApplicationSettings.Default.StringsDisplayMode is Settings.StringsDisplayMode.Short && valueString.Length > MaxStringLength)
                {
                    // Keeps 39 characters plus an ellipsis, so the result is exactly 40 long; a
                    // 50-character string becomes its first 39 characters and '…'.
                    return valueString.Substring(0, MaxStringLength - 1) + '…';
                }
                return valueString;
            }

            // Null, empty or non-string values use a string parameter before the localized
            // default.
            var parameterString = parameter as string;
            if (parameterString != null)
            {
                return parameterString;
            }
            
            return UIElements.Script_EmptyTextBlock_Representation;
        }

        object? IValueConverter.ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
