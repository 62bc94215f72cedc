using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Desktop.Tests;

/// <summary>
/// The X server the tests run against ($DISPLAY, with an EWMH window manager), driven and read
/// with xdotool and xprop.
/// </summary>
internal static class XHost
{
    public static string Run(string file, params string[] args)
    {
        using var process = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    public static Point WindowPosition(ulong window)
    {
        var match = Regex.Match(Run("xdotool", "getwindowgeometry", window.ToString()), @"Position: (-?\d+),(-?\d+)");
        return new Point(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
    }

    public static bool WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 50 && !condition(); i++)
            Thread.Sleep(100);
        return condition();
    }
}

/// <summary>
/// A plain red xmessage window with a unique title, closed by its process id.
/// </summary>
internal sealed class TestWindow : IDisposable
{
    private readonly Process _process;

    public TestWindow(int x = 100, int y = 100, int width = 400, int height = 300)
    {
        var name = "desktop-tests-" + Guid.NewGuid().ToString("N");
        _process = Process.Start(new ProcessStartInfo("xmessage",
            ["-name", name, "-geometry", $"{width}x{height}+{x}+{y}", "-xrm", "*background: red", "-xrm", "*foreground: red", "-xrm", "*borderColor: red", name]))!;
        XHost.WaitFor(() => XHost.Run("xdotool", "search", "--onlyvisible", "--name", name).Trim().Length > 0);
        Id = ulong.Parse(XHost.Run("xdotool", "search", "--onlyvisible", "--name", name).Split('\n')[0]);
        var info = XHost.Run("xwininfo", "-id", Id.ToString());
        int Read(string label) => int.Parse(Regex.Match(info, label + @":\s+(-?\d+)").Groups[1].Value);
        Bounds = new Rectangle(Read("Absolute upper-left X"), Read("Absolute upper-left Y"), Read("Width"), Read("Height"));
    }

    public ulong Id { get; }

    /// <summary>
    /// The client area in root coordinates.
    /// </summary>
    public Rectangle Bounds { get; }

    public string Property(string name) => XHost.Run("xprop", "-id", Id.ToString(), name);

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}
