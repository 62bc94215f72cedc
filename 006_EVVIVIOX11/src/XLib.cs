/*
 * Declares P/Invoke bindings to libX11.so.6 through source-generated LibraryImport stubs, covering
 * displays, atoms, client-message events, screen capture, the Xkb keyboard extension and window
 * trees. Public entry points pass Xlib pointers as safe handle types, so a display from
 * XOpenDisplay or XkbOpenDisplay is created first and then passed to every other call. The release
 * functions stay internal and take raw nint pointers.
 */
namespace EVVIVIO.X11;

using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11.KeyboardExtension;
using EVVIVIO.X11.SafeHandles;

[SupportedOSPlatform("linux")]
public static partial class XLib
{
    /// <summary>
    /// Requested Xkb version; copy these into locals because the version arguments of
    /// XkbOpenDisplay and XkbQueryExtension are ref, and the library may write back the server's
    /// version.
    /// </summary>
    public const int XkbMajorVersion = 1;
    public const int XkbMinorVersion = 0;
    /// <summary>
    /// Fixed Xkb protocol counts: 16 virtual modifiers, 32 indicators and 4 keyboard groups.
    /// </summary>
    public const int XkbNumVirtualMods = 16;
    public const int XkbNumIndicators = 32;
    public const int XkbNumKbdGroups = 4;

    [LibraryImport("libX11.so.6")]
    internal static partial XStatus XCloseDisplay(nint display);

    [LibraryImport("libX11.so.6")]
    internal static partial XStatus XFree(nint handle);

    [LibraryImport("libX11.so.6")]
    internal static partial int XDestroyImage(nint ximage);

    /// <summary>
    /// Every bit set; on a 32-bit platform the unchecked cast truncates to 0xFFFFFFFF, still all
    /// ones, so XGetImage reads every plane.
    /// </summary>
    public static CULong AllPlanes { get; } = new CULong(unchecked((nuint)0xFFFFFFFFFFFFFFFFL));

    private const string LibX11 = "libX11.so.6";

    /// <summary>
    /// A null name makes Xlib use the DISPLAY environment variable.
    /// </summary>
    [LibraryImport(LibX11, StringMarshalling = StringMarshalling.Utf8)]
    public static partial SafeDisplayHandle XOpenDisplay(string? display_name = null);

    [LibraryImport(LibX11)]
    public static partial SafeAtomHandle XGetAtomName(SafeDisplayHandle display, Atom atom);

    /// <summary>
    /// With onlyIfExists true, an unknown name yields None instead of creating the atom.
    /// </summary>
    [LibraryImport(LibX11, StringMarshalling = StringMarshalling.Utf8)]
    public static partial Atom XInternAtom(SafeDisplayHandle display, string atomName, [MarshalAs(UnmanagedType.Bool)] bool onlyIfExists);

    /// <summary>
    /// discard true also drops events still queued for this client.
    /// </summary>
    [LibraryImport(LibX11)]
    public static partial void XSync(SafeDisplayHandle display, [MarshalAs(UnmanagedType.Bool)] bool discard = false);

    [LibraryImport(LibX11)]
    public static partial XStatus XSendEvent(SafeDisplayHandle display, Window window, [MarshalAs(UnmanagedType.Bool)] bool propagate, EventMask eventMask, ref XClientMessageEvent clientMessageEventSend);

    /// <summary>
    /// The x, y, width and height region is relative to the window.
    /// </summary>
    [LibraryImport(LibX11)]
    public static partial SafeImageHandle XGetImage(SafeDisplayHandle display, Window window, int x, int y, uint width, uint height, CULong plane_mask, ImageFormat format);

    [LibraryImport(LibX11)]
    public static partial CULong XGetPixel(SafeImageHandle ximage, int x, int y);

    [LibraryImport(LibX11)]
    [return:MarshalAs(UnmanagedType.I1)]
    public static partial bool XkbIgnoreExtension([MarshalAs(UnmanagedType.I1)] bool ignore);

    /// <summary>
    /// major and minor go in as the requested version and come back as the library's; result tells
    /// why opening failed.
    /// </summary>
    [LibraryImport(LibX11, StringMarshalling = StringMarshalling.Utf8)]
    public static partial SafeDisplayHandle XkbOpenDisplay(string? display, out int eventCode, out int errorCode, ref int major, ref int minor, out XOpenDisplayResult result);

    [LibraryImport(LibX11)]
    [return:MarshalAs(UnmanagedType.I1)]
    public static partial bool XkbQueryExtension(SafeDisplayHandle display, out int opCode, out int eventCode, out int errorCode, ref int major, ref int minor);

    /// <summary>
    /// The same handle type carries the keyboard description that XkbGetControls, XkbGetNames and
    /// the two free calls take.
    /// </summary>
    [LibraryImport(LibX11)]
    public static partial SafeAtomHandle XkbAllocKeyboard();

    [LibraryImport(LibX11)]
    public static partial XStatus XkbGetState(SafeDisplayHandle display, XkbKeyboardSpec deviceSpec, out XkbState state);

    /// <summary>
    /// Only state bits set in affect change their selection; each is turned on when also set in
    /// details.
    /// </summary>
    [LibraryImport(LibX11)]
    public static partial XStatus XkbSelectEventDetails(SafeDisplayHandle display, XkbKeyboardSpec deviceId, XkbEventType eventType, XkbStateMask affect, XkbStateMask details);

    [LibraryImport(LibX11)]
    public static partial XStatus XkbGetControls(SafeDisplayHandle display, XkbControlsDetailMask which, SafeAtomHandle desc);

    [LibraryImport(LibX11)]
    public static partial XStatus XkbGetNames(SafeDisplayHandle display, XkbNamesComponentMask which, SafeAtomHandle desc);

    /// <summary>
    /// freeMap true also frees the component block itself, not only the parts chosen by which.
    /// </summary>
    [LibraryImport(LibX11)]
    public static partial XStatus XkbFreeNames(SafeAtomHandle desc, XkbNamesComponentMask which, [MarshalAs(UnmanagedType.I1)] bool freeMap);

    [LibraryImport(LibX11)]
    public static partial void XkbFreeControls(SafeAtomHandle desc, XkbControlsDetailMask which, [MarshalAs(UnmanagedType.I1)] bool freeMap);

    [LibraryImport(LibX11)]
    public static partial Window XDefaultRootWindow(SafeDisplayHandle display);

    [LibraryImport(LibX11)]
    public static partial nint XGetWindowAttributes(SafeDisplayHandle display, Window window, out XWindowAttributes window_attributes_return);

    [LibraryImport(LibX11)]
    public static partial void XMoveWindow(SafeDisplayHandle display, Window window, int x, int y);

    [LibraryImport(LibX11)]
    public static partial void XIconifyWindow(SafeDisplayHandle display, Window window, int screenNumber);

    /// <summary>
    /// SizeParamIndex 5 counts from zero, pointing at childrenNumber, which gives the length of the
    /// children array.
    /// </summary>
    [LibraryImport(LibX11)]
    public static partial XStatus XQueryTree(SafeDisplayHandle display, Window window, out Window root, out Window parent, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] out Window[]? children, out uint childrenNumber);

    /// <summary>
    /// The UTF-8 marshaller converts the returned C string into name.
    /// </summary>
    [LibraryImport(LibX11, StringMarshalling = StringMarshalling.Utf8)]
    public static partial XStatus XFetchName(SafeDisplayHandle display, Window window, out string name);

    [LibraryImport(LibX11)]
    public static partial XStatus XMapRaised(SafeDisplayHandle display, Window window);

    [LibraryImport(LibX11)]
    public static partial XStatus XTranslateCoordinates(SafeDisplayHandle display, Window srcWindow, Window destinationWindow, int srcX, int srcY, out int destinationX, out int destinationY, out Window destination);
}
