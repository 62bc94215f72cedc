using System.Diagnostics;
using Activities.Desktop.Linux.Core;
using Desktop.Core.Extensions;
using Desktop.InputHooks;
using Images.Core.Extensions;
using Splat;
using Tmds.DBus.Protocol;
using VisualProvider;
using Xunit;

namespace DesktopLinux.Tests;

/// <summary>
/// The accessibility host of the tests, on the X display the test script starts (DISPLAY): a
/// private D-Bus session (its activation starts the AT-SPI bus launcher and registry, which end with
/// it), the variables the provider checks, the desktop services the Studio registers, and the
/// test project's GTK app (its StartApp) on that accessibility bus. The processes started here are
/// stopped by id.
/// </summary>
public sealed partial class AtSpiHost : IDisposable
{
    private readonly Process _bus;
    private readonly Process _app;
    private readonly string _runtimeDir = Directory.CreateTempSubdirectory("atspi-").FullName;

    public AtSpiHost()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            throw new InvalidOperationException("DISPLAY is not set: the tests need an X server (test.sh starts Xvfb).");
        File.SetUnixFileMode(_runtimeDir, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        _bus = Start("dbus-daemon", "--session --nofork --print-address=1", redirect: true);
        var address = _bus.StandardOutput.ReadLine() ?? throw new InvalidOperationException("dbus-daemon gave no address");
        Environment.SetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS", address);
        foreach (var (name, value) in Variables)
            Environment.SetEnvironmentVariable(name, value);

        Locator.CurrentMutable.RegisterXdo().RegisterHookEventListener().RegisterMouseEmulator().RegisterVirtualScreen();

        // Asking for the address activates the accessibility bus; the app is pointed at it.
        var a11yAddress = new SessionDbus(Connection.Session, "org.a11y.Bus").CreateBus("/org/a11y/bus").GetAddressAsync().GetAwaiter().GetResult();
        _app = StartApp(a11yAddress);

        Provider = new LinuxVisualProvider();
        App = WaitFor(() => Provider.GetElementByXPathAsync($"/application[@Name = '{AppName}']/frame"));
    }

    public static readonly (string, string)[] Variables =
    [
        ("GTK_MODULES", "gail:atk-bridge"), ("OOO_FORCE_DESKTOP", "gnome"), ("GNOME_ACCESSIBILITY", "1"),
        ("QT_ACCESSIBILITY", "1"), ("QT_LINUX_ACCESSIBILITY_ALWAYS_ON", "1"), ("ACCESSIBILITY_ENABLED", "1"),
    ];

    public LinuxVisualProvider Provider { get; }

    /// <summary>
    /// The app's main frame.
    /// </summary>
    public IVisualElement App { get; }

    /// <summary>
    /// Polls until the lookup gives an element (the app and its widgets appear asynchronously).
    /// </summary>
    public static T WaitFor<T>(Func<Task<T?>> lookup, int seconds = 20) where T : class
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            var result = lookup().GetAwaiter().GetResult();
            if (result is not null)
                return result;
            if (DateTime.UtcNow > until)
                throw new TimeoutException("element did not appear");
            Thread.Sleep(200);
        }
    }

    public void Dispose()
    {
        Provider.Dispose();
        Stop(_app);
        Stop(_bus);
        Directory.Delete(_runtimeDir, true);
    }

    private Process Start(string file, string args, bool redirect = false, string? a11yAddress = null)
    {
        var info = new ProcessStartInfo(file, args) { RedirectStandardOutput = redirect, UseShellExecute = false };
        info.Environment["XDG_RUNTIME_DIR"] = _runtimeDir;
        info.Environment.Remove("NO_AT_BRIDGE");
        if (a11yAddress is not null)
            info.Environment["AT_SPI_BUS_ADDRESS"] = a11yAddress;
        return Process.Start(info) ?? throw new InvalidOperationException(file);
    }

    private static void Stop(Process process)
    {
        if (!process.HasExited)
            process.Kill();
        process.WaitForExit(5000);
    }
}

[CollectionDefinition(Name)]
public sealed class AtSpiCollection : ICollectionFixture<AtSpiHost>
{
    public const string Name = "AT-SPI host";
}
