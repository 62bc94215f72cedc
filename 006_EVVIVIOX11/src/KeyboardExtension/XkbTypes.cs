namespace EVVIVIO.X11.KeyboardExtension;

using System.Runtime.InteropServices;

/// <summary>
/// The device spec of the Xkb calls (XKB.h).
/// </summary>
public enum XkbKeyboardSpec : uint
{
}

/// <summary>
/// Xkb event types (XKB.h).
/// </summary>
public enum XkbEventType : uint
{
}

/// <summary>
/// State components (XKB.h), passed as C unsigned long.
/// </summary>
[Flags]
public enum XkbStateMask : ulong
{
}

/// <summary>
/// Controls detail masks (XKB.h). XkbGetControls takes a C unsigned long, so the enum is 64 bits wide.
/// </summary>
[Flags]
public enum XkbControlsDetailMask : ulong
{
}

/// <summary>
/// Names component masks (XKB.h).
/// </summary>
[Flags]
public enum XkbNamesComponentMask : uint
{
}

/// <summary>
/// XkbStateRec (XKBstr.h).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct XkbState
{
    public byte group;
    public byte locked_group;
    public ushort base_group;
    public ushort latched_group;
    public byte mods;
    public byte base_mods;
    public byte latched_mods;
    public byte locked_mods;
    public byte compat_state;
    public byte grab_mods;
    public byte compat_grab_mods;
    public byte lookup_mods;
    public byte compat_lookup_mods;
    public ushort ptr_buttons;
}
