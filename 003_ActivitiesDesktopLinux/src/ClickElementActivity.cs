/*
 * Clicks a desktop element that the base pipeline located. The click is either handed to the
 * element itself or made by moving an emulated mouse to the element's centre and clicking there.
 * ExecuteAsync runs only after the base class has filled Element, and it first rejects a null
 * element. IsProgrammatic chooses the path. FocusBeforeClick affects only the element's own click,
 * while ClickType is passed on both paths.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Activities.Desktop.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Extensions;
using Desktop.Core.Mouse;
using Splat;
using Resources = Desktop.Core.Properties.Resources;

namespace Activities.Desktop.Linux;

[SupportedOSPlatform("linux")]
[LocalizableScreenName(nameof(Resources.ClickElement_ScreenName), typeof(Resources))]
[LocalizableDescription(nameof(Resources.ClickElement_Description), typeof(Resources))]
[LocalizableOptionList(typeof(Resources), nameof(Resources.ClickElement_Option1), nameof(Resources.ClickElement_Option2))]
[LocalizableOptionsDescriptions(typeof(Resources), nameof(Resources.ClickElement_Option1_Description), nameof(Resources.ClickElement_Option2_Description))]
[LocalizablePath(nameof(Resources.DesktopMouseActivity_Path), typeof(Resources))]
[PathIndex(50, 80, 20)]
public class ClickElementActivity : LinuxDesktopBaseActivity
{
    /// <summary>
    /// Optional injected emulator; when it is null, MouseEmulator falls back to the Splat locator.
    /// IgnoreDataMember keeps it out of the activity's serialized settings.
    /// </summary>
    [IgnoreDataMember]
    private readonly IMouseEmulator? _mouseEmulator;

    public ClickElementActivity() : this(null)
    { }

    [LocalizableScreenName(nameof(Resources.ClickElement_IsProgrammatic_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.ClickElement_IsProgrammatic_Description), typeof(Resources))]
    public bool IsProgrammatic { get; set; } = true;

    [LocalizableScreenName(nameof(Resources.ClickElement_FocusBeforeClick_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.ClickElement_FocusBeforeClick_Description), typeof(Resources))]
    public bool FocusBeforeClick { get; set; } = true;

    public ClickElementActivity(IMouseEmulator? mouseEmulator)
    {
        _mouseEmulator = mouseEmulator;
    }

    [LocalizableScreenName(nameof(Resources.ClickText_ClickType_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.ClickText_ClickType_Description), typeof(Resources))]
    public MouseClickType ClickType { get; set; }

    /// <summary>
    /// Nothing is cached here, so when no emulator was injected each access resolves from
    /// Locator.Current again.
    /// </summary>
    private IMouseEmulator MouseEmulator => _mouseEmulator ?? Locator.Current.GetRequiredService<IMouseEmulator>();

    public override string GetRepresentation(int? optionID)
    {
        return optionID switch
        {
            0 => Resources.ClickElement_Representation_Option0,
            1 => Resources.ClickElement_Representation_Option1,
            _ => String.Empty
        };
    }

    protected override Task ExecuteAsync()
    {
        ThrowIfElementIsNull();

        // The programmatic path never touches the mouse emulator, so no emulator needs to be
        // registered when it is taken.
        if (IsProgrammatic)
        {
            Element.Click(ClickType, FocusBeforeClick, 50, 50);
            return Task.CompletedTask;
        }

        var elementRectangle = Element.GetRectangle();
        // Integer division rounds the centre down, so a rectangle at (100, 40) sized 81 x 30 gives
        // (140, 55).
        var center = new Point(elementRectangle.X + elementRectangle.Width / 2, elementRectangle.Y + elementRectangle.Height / 2);
        // The cursor has to be moved first because the emulator's Click takes only the click type
        // and no position.
        MouseEmulator.MoveCursorTo(center);
        MouseEmulator.Click(ClickType);
        return Task.CompletedTask;
    }
}
