using System;
using Avalonia;
using Avalonia.ReactiveUI;
using Studio.Extensions;

namespace Studio;

/// <summary>
/// Entry point of the Studio.
/// </summary>
internal static class Program
{
    [STAThread]
    public static int Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .UseReactiveUI()
            .UseCustomFileDialogs()
            .LogToTrace();
}
