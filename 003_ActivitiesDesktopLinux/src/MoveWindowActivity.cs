/*
 * Moves the X11 window that owns the located element to an offset from its main frame's position.
 * It needs a LinuxUIElement to reach both the X window and the main frame. It then opens a
 * connection to the X display, issues the move and syncs before the connection is disposed.
 */
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Activities.Desktop.Linux.Core;
using Activities.Desktop.Linux.Core.Exceptions;
using Activities.Desktop.Linux.Properties;
using VALVINOR.Core.Attributes;
using EVVIVIO.X11;
using Resources = Activities.Desktop.Linux.Properties.Resources;

namespace Activities.Desktop.Linux;

[SupportedOSPlatform("linux")]
[LocalizableScreenName(nameof(Resources.MoveWindow_ScreenName), typeof(Resources))]
[LocalizableDescription(nameof(Resources.MoveWindow_Description), typeof(Resources))]
[LocalizableOptionList(typeof(Resources), nameof(Resources.MoveWindow_Option0), nameof(Resources.MoveWindow_Option1))]
[LocalizableOptionsDescriptions(typeof(Resources), nameof(Resources.MoveWindow_Option0_Description), nameof(Resources.MoveWindow_Option1_Description))]
[PathIndex(50, 20)]
public class MoveWindowActivity : LinuxDesktopBaseActivity
{
    [LocalizableScreenName(nameof(Resources.MoveWindow_Xvalue_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.MoveWindow_Xvalue_Description), typeof(Resources))]
    [IsRequired(true)]
    public int X { get; set; }

    [LocalizableScreenName(nameof(Resources.MoveWindow_Yvalue_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.MoveWindow_Yvalue_Description), typeof(Resources))]
    [IsRequired(true)]
    public int Y { get; set; }
    
    public override string GetRepresentation(int? optionID)
    {
        return optionID switch
        {
            0 => Resources.MoveWindow_Option0_Representation,
            1 => Resources.MoveWindow_Option1_Representation,
            _ => string.Empty
        };
    }

    protected override async Task ExecuteAsync()
    {
        ThrowIfElementIsNull();
        
        // An element of any other UIElement type cannot supply an X window, so it is reported as
        // not found.
        if (Element is not LinuxUIElement linuxUiElement)
        {
            throw new ElementNotFoundException(Resources.Exception_ElementNotFound);
        }
        
        var window = await linuxUiElement.GetXWindowAsync().ConfigureAwait(false);

        if (window is null)
        {
            throw new XWindowNotFoundException(Resources.Exception_XWindowNotFound);
        }

        // The frame's rectangle gives the origin that the X and Y offsets are added to.
        var mainFrame = await linuxUiElement.GetMainFrameAsync().ConfigureAwait(false);
        var frameRectangle = await mainFrame.GetRectangleAsync().ConfigureAwait(false);


        // Passing null to XOpenDisplay opens the display named by the DISPLAY environment
        // variable.
        using var display = XLib.XOpenDisplay(null);
        // The target is the frame origin plus the offsets, so a frame at (200, 100) with X = 10
        // and Y = -20 moves the window to (210, 80).
        XLib.XMoveWindow(display, window.Value, frameRectangle.X + X, frameRectangle.Y + Y);
        // XSync waits until the server has processed the move before the display is closed, and
        // false keeps any queued events.
        XLib.XSync(display, false);
    }
}
