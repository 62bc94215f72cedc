using System;
using Avalonia;
using Avalonia.ReactiveUI;

namespace Agent.Avalonia
{
    internal static class Program
    {
        /// <summary>
        /// The exit code is the one the application shuts down with: 1 for a second instance.
        /// </summary>
        [STAThread]
        public static int Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();
    }
}
