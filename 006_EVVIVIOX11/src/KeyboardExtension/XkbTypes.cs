namespace EVVIVIO.X11.KeyboardExtension;

using System.Runtime.InteropServices;

/// <summary>
/// The device spec of the Xkb calls (XKB.h).
/// </summary>
public enum XkbKeyboardSpec : uint
{
    XkbUseCoreKbd = 0x0100,
}

/// <summary>
/// Xkb event types (XKB.h).
/// </summary>
public enum XkbEventType : uint
{
    XkbNewKeyboardNotify = 0,
    XkbMapNotify = 1,
    XkbStateNotify = 2,
    XkbControlsNotify = 3,
    XkbNamesNotify = 6,
}

/// <summary>
/// State components (XKB.h), passed as C unsigned long.
/// </summary>
[Flags]
public enum XkbStateMask : ulong
{
    XkbModifierStateMask = 1 << 0,
    XkbGroupStateMask = 1 << 4,
    XkbGroupBaseMask = 1 << 5,
    XkbGroupLatchMask = 1 << 6,
    XkbGroupLockMask = 1 << 7,
    XkbAllStateComponentsMask = 0x3fff,
}

/// <summary>
/// Controls detail masks (XKB.h). XkbGetControls takes a C unsigned long, so the enum is 64 bits wide.
/// </summary>
[Flags]
public enum XkbControlsDetailMask : ulong
{
    XkbGroupsWrapMask = 1 << 27,
    XkbAllControlsMask = 0xF8001FFF,
}

/// <summary>
/// Names component masks (XKB.h).
/// </summary>
[Flags]
public enum XkbNamesComponentMask : uint
{
    XkbSymbolsNameMask = 1 << 2,
    XkbGroupNamesMask = 1 << 12,
    XkbAllNamesMask = 0x3fff,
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
