using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.ReactiveUI;
using Studio.Tests;

[assembly: AvaloniaTestApplication(typeof(StudioStart))]
// One App and UI thread for the whole run: per-test isolation resets Dispatcher.UIThread between tests, and a thread
// that reads it then (the autosave's interval posts from the thread pool) takes it, so the next test can't run frames.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
// The tests share the one UI thread and the App's settings: one at a time, so none runs between another's steps.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Studio.Tests;

/// <summary>
/// Starts the Studio's App on the headless platform as Program does (ReactiveUI, the App's Initialize),
/// with the settings file in a folder of its own.
/// </summary>
public static class StudioStart
{
    public static readonly string ConfigHome = Directory.CreateTempSubdirectory("studio-config-").FullName;

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        return AppBuilder.Configure<App>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .UseReactiveUI();
    }

    /// <summary>
    /// What the desktop lifetime of Program adds once the App is initialized: App builds the main window
    /// for it (the headless session has no desktop lifetime, so a second App instance is handed one).
    /// </summary>
    public static Window CreateMainWindow()
    {
        var lifetime = new ClassicDesktopStyleApplicationLifetime();
        new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
        return lifetime.MainWindow!;
    }
}
