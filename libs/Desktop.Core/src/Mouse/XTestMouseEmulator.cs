namespace Desktop.Core.Mouse;

using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;

/// <summary>
/// A mouse emulator over the XTEST extension (libXtst), on the display named by DISPLAY.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed partial class XTestMouseEmulator : IMouseEmulator
{
    private const string LibXtst = "libXtst.so.6";

    public void MoveCursorTo(Point point)
    {
        using var display = OpenDisplay();
        XTestFakeMotionEvent(display, -1, point.X, point.Y, default);
        XLib.XSync(display, false);
    }

    public void Click(MouseClickType clickType)
    {
        var (button, count) = clickType switch
        {
            MouseClickType.RightClick => (3u, 1),
            MouseClickType.MiddleClick => (2u, 1),
            MouseClickType.DoubleClick => (1u, 2),
            _ => (1u, 1),
        };

        using var display = OpenDisplay();
        for (var i = 0; i < count; i++)
        {
            XTestFakeButtonEvent(display, button, true, default);
            XTestFakeButtonEvent(display, button, false, default);
        }

        XLib.XSync(display, false);
    }

    private static SafeDisplayHandle OpenDisplay()
    {
        var display = XLib.XOpenDisplay(null);
        if (!display.IsInvalid)
            return display;

        display.Dispose();
        throw new InvalidOperationException("Cannot open the X display.");
    }

    [LibraryImport(LibXtst)]
    private static partial int XTestFakeMotionEvent(SafeDisplayHandle display, int screen, int x, int y, CULong delay);

    [LibraryImport(LibXtst)]
    private static partial int XTestFakeButtonEvent(SafeDisplayHandle display, uint button, [MarshalAs(UnmanagedType.Bool)] bool isPress, CULong delay);
}
