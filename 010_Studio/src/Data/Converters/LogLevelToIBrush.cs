/*
 * Maps a log level to a brush looked up by key in the application resources, for colouring log
 * entries in bindings. The lookup runs on every conversion, so the current resource value is used
 * each time.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Styling;

namespace Studio.Data.Converters;

class LogLevelToIBrush : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is VALVINOR.Core.Base.LogLevel level)
        {
            // Any level not listed here, Info included, uses the Info brush. A resource that is
            // missing or is not an IBrush gives null through the 'as' cast.
            return level switch
            {
                VALVINOR.Core.Base.LogLevel.Debug => Application.Current.GetResource("LogData_Color_Debug") as IBrush,
                VALVINOR.Core.Base.LogLevel.Error => Application.Current.GetResource("LogData_Color_Error") as IBrush,
                VALVINOR.Core.Base.LogLevel.Fatal => Application.Current.GetResource("LogData_Color_Fatal") as IBrush,
                VALVINOR.Core.Base.LogLevel.Trace => Application.Current.GetResource("LogData_Color_Trace") as IBrush,
                VALVINOR.Core.Base.LogLevel.Warn => Application.Current.GetResource("LogData_Color_Warn") as IBrush,
                _ => Application.Current.GetResource("LogData_Color_Info") as IBrush,
            };
        }

        // Values that are not a log level, null included, produce no brush.
        return null;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
