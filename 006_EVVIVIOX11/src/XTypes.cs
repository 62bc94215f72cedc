namespace EVVIVIO.X11;

using System.Runtime.InteropServices;
using EVVIVIO.X11.Enums;

/// <summary>
/// An X window id (XID, C unsigned long).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public readonly record struct Window(nuint Value)
{
    public override string ToString() => $"0x{Value:x}";
}

/// <summary>
/// An X atom (C unsigned long). <see cref="None"/> is the null atom.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public readonly record struct Atom(nuint Value)
{
    public static Atom None => default;

    public static explicit operator long(Atom atom) => (long)atom.Value;

    public override string ToString() => $"0x{Value:x}";
}

/// <summary>
/// The raw int an Xlib call returns (Status or int). Its meaning depends on the function: Status
/// calls return non-zero on success, the Xkb getters return Success (0).
/// </summary>
public enum XStatus
{
}

/// <summary>
/// Event masks from X.h (C long), as passed to XSendEvent.
/// </summary>
[Flags]
public enum EventMask : long
{
    SubstructureNotifyMask = 1L << 19,
    SubstructureRedirectMask = 1L << 20,
}

/// <summary>
/// Image formats from X.h for XGetImage.
/// </summary>
public enum ImageFormat
{
    ZPixmap = 2,
}

/// <summary>
/// The reason XkbOpenDisplay gives in its reason_rtrn.
/// </summary>
public enum XOpenDisplayResult
{
}

/// <summary>
/// The five C longs of a format-32 client message.
/// </summary>
[System.Runtime.CompilerServices.InlineArray(5)]
public struct ClientMessageData
{
    private CLong _element;
}

/// <summary>
/// XClientMessageEvent from Xlib.h.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct XClientMessageEvent
{
    public const int ClientMessage = 33;

    public int type;
    public CULong serial;
    public int send_event;
    public nint display;
    public Window window;
    public Atom message_type;
    public int format;
    public ClientMessageData data;
}

/// <summary>
/// XWindowAttributes from Xlib.h.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct XWindowAttributes
{
    public int x;
    public int y;
    public int width;
    public int height;
    public int border_width;
    public int depth;
    public nint visual;
    public Window root;
    public int @class;
    public int bit_gravity;
    public int win_gravity;
    public int backing_store;
    public CULong backing_planes;
    public CULong backing_pixel;
    public int save_under;
    public CULong colormap;
    public int map_installed;
    public MapState map_state;
    public CLong all_event_masks;
    public CLong your_event_mask;
    public CLong do_not_propagate_mask;
    public int override_redirect;
    public nint screen;
}
