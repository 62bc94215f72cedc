namespace EVVIVIO.X11;

using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11.SafeHandles;

/// <summary>
/// Window helpers over <see cref="XLib"/> that the desktop activities call.
/// </summary>
[SupportedOSPlatform("linux")]
public static partial class XLibExtensions
{
    [LibraryImport("libX11.so.6")]
    private static partial int XGrabServer(SafeDisplayHandle display);

    [LibraryImport("libX11.so.6")]
    private static partial int XUngrabServer(SafeDisplayHandle display);

    [LibraryImport("libX11.so.6")]
    private static partial int XGetWindowProperty(SafeDisplayHandle display, Window window, Atom property, CLong offset, CLong length, [MarshalAs(UnmanagedType.Bool)] bool delete, Atom requestType, out Atom actualType, out int actualFormat, out CULong itemCount, out CULong bytesAfter, out nint data);

    /// <summary>
    /// Sends a format-32 client message about <paramref name="window"/> to the root window, the way
    /// EWMH asks (_NET_ACTIVE_WINDOW, _NET_WM_STATE, ...), so that the window manager acts on it.
    /// </summary>
    public static void SendClientMessage(this SafeDisplayHandle display, Window window, string messageType, long[] data)
    {
        var message = new XClientMessageEvent
        {
            type = XClientMessageEvent.ClientMessage,
            send_event = 1,
            window = window,
            message_type = XLib.XInternAtom(display, messageType, false),
            format = 32,
        };
        for (var i = 0; i < Math.Min(data.Length, 5); i++)
            message.data[i] = new CLong((nint)data[i]);

        XLib.XSendEvent(display, XLib.XDefaultRootWindow(display), false,
            EventMask.SubstructureRedirectMask | EventMask.SubstructureNotifyMask, ref message);
        XLib.XSync(display, false);
    }

    /// <summary>
    /// Every window below <paramref name="window"/>, parents before their children, bottom to top.
    /// </summary>
    public static IEnumerable<Window> GetAllChildren(this SafeDisplayHandle display, Window window)
    {
        XLib.XQueryTree(display, window, out _, out _, out var children, out _);
        foreach (var child in children ?? [])
        {
            yield return child;
            foreach (var grandChild in display.GetAllChildren(child))
                yield return grandChild;
        }
    }

    /// <summary>
    /// Finds the window that covers exactly this screen rectangle, mapped or not (an iconified
    /// window is unmapped), as the client window the window manager acts on: the one with WM_STATE.
    /// A matching window manager frame (GTK reports its frame extents) gives the client inside it.
    /// Without a window manager nothing has WM_STATE, and the first match is taken.
    /// </summary>
    public static Window? FindXWindow(this Rectangle rectangle)
    {
        using var display = XLib.XOpenDisplay(null);
        if (display.IsInvalid)
            return null;

        var root = XLib.XDefaultRootWindow(display);
        var wmState = XLib.XInternAtom(display, "WM_STATE", true);
        // Holding the server keeps other clients from destroying windows during the walk: a
        // request on a destroyed window would reach Xlib's default error handler, which exits.
        XGrabServer(display);
        try
        {
            return FindXWindow(display, root, wmState, rectangle);
        }
        finally
        {
            XUngrabServer(display);
            XLib.XSync(display, false);
        }
    }

    private static Window? FindXWindow(SafeDisplayHandle display, Window root, Atom wmState, Rectangle rectangle)
    {
        Window? firstMatch = null;
        foreach (var window in display.GetAllChildren(root))
        {
            XLib.XGetWindowAttributes(display, window, out var attributes);
            if (attributes.width != rectangle.Width || attributes.height != rectangle.Height)
                continue;

            XLib.XTranslateCoordinates(display, window, root, 0, 0, out var x, out var y, out _);
            if (x != rectangle.X || y != rectangle.Y)
                continue;

            if (wmState != Atom.None)
            {
                foreach (var candidate in display.GetAllChildren(window).Prepend(window))
                {
                    if (HasProperty(display, candidate, wmState))
                        return candidate;
                }
            }

            firstMatch ??= window;
        }

        return firstMatch;
    }

    private static bool HasProperty(SafeDisplayHandle display, Window window, Atom property)
    {
        XGetWindowProperty(display, window, property, default, new CLong(1), false, Atom.None,
            out var actualType, out _, out _, out _, out var data);
        if (data != 0)
            XLib.XFree(data);
        return actualType != Atom.None;
    }
}
