using System.Runtime.InteropServices;
using EVVIVIO.X11.SafeHandles;

namespace EVVIVIO.X11;

/// <summary>
/// Window creation for the element highlight: plain windows that the window manager leaves alone
/// (override-redirect) in one colour.
/// </summary>
public static partial class XLib
{
    /// <summary>The value-mask bits of XCreateWindow's attributes that the highlight sets.</summary>
    public const uint CWBackPixel = 1 << 1, CWOverrideRedirect = 1 << 9, InputOutput = 1;

    [LibraryImport(LibX11)]
    public static partial Window XCreateWindow(SafeDisplayHandle display, Window parent, int x, int y, uint width, uint height,
        uint borderWidth, int depth, uint windowClass, nint visual, nuint valueMask, ref XSetWindowAttributes attributes);

    [LibraryImport(LibX11)]
    public static partial XStatus XDestroyWindow(SafeDisplayHandle display, Window window);
}

/// <summary>
/// Xlib's XSetWindowAttributes (the fields in C order, for 64-bit Linux).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct XSetWindowAttributes
{
    public nuint background_pixmap;
    public nuint background_pixel;
    public nuint border_pixmap;
    public nuint border_pixel;
    public int bit_gravity;
    public int win_gravity;
    public int backing_store;
    public nuint backing_planes;
    public nuint backing_pixel;
    public int save_under;
    public nint event_mask;
    public nint do_not_propagate_mask;
    public int override_redirect;
    public nuint colormap;
    public nuint cursor;
}
