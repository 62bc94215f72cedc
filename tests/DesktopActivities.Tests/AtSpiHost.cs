using System.Diagnostics;
using Activities.Desktop.Linux.Core;
using Desktop.Core.Extensions;
using Images.Core.Extensions;
using Splat;
using VisualProvider;
using Xunit;

namespace DesktopActivities.Tests;

/// <summary>
/// The GTK fixture window (fixture_app.py) on a private D-Bus session and its accessibility bus, on the X display of
/// DISPLAY, with the variables the provider checks and the desktop services the Agent registers.
/// The processes started here are stopped by id.
/// </summary>
public sealed class AtSpiHost : IDisposable
{
    public const string AppName = "desktop-fixture";

    private readonly Process _bus;
    private readonly Process _app;
    private readonly string _runtimeDir = Directory.CreateTempSubdirectory("atspi-").FullName;

    public AtSpiHost()
    {
        _bus = Start("dbus-daemon", "--session --nofork --print-address=1", redirect: true);
        Environment.SetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS", _bus.StandardOutput.ReadLine());
        foreach (var (name, value) in new[] { ("GTK_MODULES", "gail:atk-bridge"), ("OOO_FORCE_DESKTOP", "gnome"), ("GNOME_ACCESSIBILITY", "1"),
                     ("QT_ACCESSIBILITY", "1"), ("QT_LINUX_ACCESSIBILITY_ALWAYS_ON", "1"), ("ACCESSIBILITY_ENABLED", "1") })
            Environment.SetEnvironmentVariable(name, value);

        Locator.CurrentMutable.RegisterXdo().BuildsDesktopSplatRegistrations().RegisterMouseEmulator().RegisterVirtualScreen();

        // The app is pointed at this session's accessibility bus, not at the one another session
        // may have published on the X root window.
        using var getAddress = Start("dbus-send", "--session --print-reply=literal --dest=org.a11y.Bus /org/a11y/bus org.a11y.Bus.GetAddress", redirect: true);
        var a11yAddress = getAddress.StandardOutput.ReadToEnd().Trim();
        _app = Start("/usr/bin/python3", Path.Combine(AppContext.BaseDirectory, "fixture_app.py"), a11yAddress: a11yAddress);

        Provider = new LinuxVisualProvider();
        App = WaitFor(() => Provider.GetElementByXPathAsync($"/application[@Name = '{AppName}']/frame"));
    }

    public LinuxVisualProvider Provider { get; }

    /// <summary>
    /// The app's main frame.
    /// </summary>
    public IVisualElement App { get; }

    public static T WaitFor<T>(Func<Task<T?>> lookup) where T : class
    {
        for (var i = 0; i < 100; i++)
        {
            if (lookup().GetAwaiter().GetResult() is { } result)
                return result;
            Thread.Sleep(200);
        }

        throw new TimeoutException("element did not appear");
    }

    public void Dispose()
    {
        Provider.Dispose();
        foreach (var process in new[] { _app, _bus })
        {
            process.Kill();
            process.WaitForExit(5000);
        }

        Directory.Delete(_runtimeDir, true);
    }

    private Process Start(string file, string args, bool redirect = false, string? a11yAddress = null)
    {
        var info = new ProcessStartInfo(file, args) { RedirectStandardOutput = redirect };
        info.Environment["XDG_RUNTIME_DIR"] = _runtimeDir;
        info.Environment.Remove("NO_AT_BRIDGE");
        if (a11yAddress is not null)
            info.Environment["AT_SPI_BUS_ADDRESS"] = a11yAddress;
        return Process.Start(info)!;
    }
}

[CollectionDefinition(Name)]
public sealed class AtSpiCollection : ICollectionFixture<AtSpiHost>
{
    public const string Name = "AT-SPI host";
}
