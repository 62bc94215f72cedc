namespace EVVIVIO.X11.SafeHandles;

using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// An open Xlib display, closed with XCloseDisplay.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed class SafeDisplayHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public SafeDisplayHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        XLib.XCloseDisplay(handle);
        return true;
    }
}

/// <summary>
/// Memory that Xlib allocated for the caller, released with XFree.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed class SafeAtomHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public SafeAtomHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        XLib.XFree(handle);
        return true;
    }
}

/// <summary>
/// An XImage, released with XDestroyImage.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed class SafeImageHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public SafeImageHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        XLib.XDestroyImage(handle);
        return true;
    }
}
