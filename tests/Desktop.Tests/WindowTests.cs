using EVVIVIO.X11;
using Xunit;

namespace Desktop.Tests;

public class WindowTests
{
    [Fact]
    public void WindowFoundByItsGeometryMovesWhereAsked()
    {
        using var window = new TestWindow();

        var found = window.Bounds.FindXWindow();

        Assert.Equal(window.Id, (ulong)found!.Value.Value);
        using var display = XLib.XOpenDisplay(null);
        XLib.XMoveWindow(display, found.Value, 200, 150);
        XLib.XSync(display, false);
        Assert.True(XHost.WaitFor(() => XHost.WindowPosition(window.Id) != default));
        Thread.Sleep(300);
        var first = XHost.WindowPosition(window.Id);
        XLib.XMoveWindow(display, found.Value, 260, 190);
        XLib.XSync(display, false);
        Assert.True(XHost.WaitFor(() => XHost.WindowPosition(window.Id) == first + new System.Drawing.Size(60, 40)));
    }

    [Fact]
    public void NoWindowHasAGeometryNothingCovers()
    {
        Assert.Null(new System.Drawing.Rectangle(3, 7, 11, 13).FindXWindow());
    }

    [Fact]
    public void MaximizeIconifyAndRaise()
    {
        using var window = new TestWindow();
        var found = window.Bounds.FindXWindow()!.Value;
        using var display = XLib.XOpenDisplay(null);

        var horizontal = (long)XLib.XInternAtom(display, "_NET_WM_STATE_MAXIMIZED_HORZ", false);
        var vertical = (long)XLib.XInternAtom(display, "_NET_WM_STATE_MAXIMIZED_VERT", false);
        display.SendClientMessage(found, "_NET_WM_STATE", [2, horizontal, vertical, 0, 0]);
        Assert.True(XHost.WaitFor(() => window.Property("_NET_WM_STATE").Contains("_NET_WM_STATE_MAXIMIZED_HORZ")));

        XLib.XIconifyWindow(display, found, 0);
        XLib.XSync(display, false);
        Assert.True(XHost.WaitFor(() => window.Property("WM_STATE").Contains("Iconic")));

        display.SendClientMessage(found, "_NET_ACTIVE_WINDOW", new long[5]);
        XLib.XMapRaised(display, found);
        XLib.XSync(display, false);
        Assert.True(XHost.WaitFor(() => window.Property("WM_STATE").Contains("Normal")));
    }
}
