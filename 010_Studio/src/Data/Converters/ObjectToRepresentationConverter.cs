/*
 * Turns any value into a short display text. Null shows as a literal word, strings are quoted,
 * collections and objects with no meaningful text become placeholders, and exceptions show their
 * message.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace Studio.Data.Converters;

sealed class ObjectToRepresentationConverter : IValueConverter
{
    private const string _nullString = "null";
    private const string _collectionString = "[ ... ]";
    private const string _objectString = "{ ... }";

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value == null || value is DBNull)
        {
            return _nullString;
        }
        else if (value is string @string)
        {
            return $"\"{@string}\"";
        }
        else if (value is IEnumerable)
        {
            return _collectionString;
        }
        else if (value is Exception exception)
        {
            return exception.Message;
        }

        var valueType = value.GetType();

        // If the public ToString is object's own, it would only print the type name, so the object
        // placeholder is shown instead.
        if (Array.Exists(valueType.GetMethods(BindingFlags.Instance | BindingFlags.Public), method => method.Name == nameof(ToString) && method.DeclaringType == typeof(object)))
        {
            return _objectString;
        }

        string result = string.Empty;
        try
        {
            result = value.ToString()!;
        }
        catch (InvalidOperationException e)
        {
            // A JsonProperty whose ToString throws is shown as the Undefined kind. Any other
            // InvalidOperationException is thrown again.
            if(valueType.FullName == "System.Text.Json.JsonProperty")
            {
                return JsonValueKind.Undefined;
            }

            throw e;
        }
        // An empty ToString result also falls back to the object placeholder.
        return result.Length > 0 ? result : _objectString;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
