/*
 * On Linux, turns off the DBus file picker in the X11 platform options. On other systems the
 * builder is returned unchanged.
 */
using System;
using Avalonia;

namespace Studio.Extensions;

internal static class AppBuilderExtensions
{
    internal static AppBuilder UseCustomFileDialogs(this AppBuilder builder)
    {
        if (OperatingSystem.IsLinux())
        {
            return builder.With(new X11PlatformOptions { UseDBusFilePicker = false });
        }

        return builder;
    }
}
