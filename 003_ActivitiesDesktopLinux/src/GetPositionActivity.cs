/*
 * Reads the screen rectangle of the element found by the base pipeline and exposes it as the
 * Position output. Option 0 locates the element by XPath first, and option 1 uses an element that
 * was already supplied.
 */
using System.Drawing;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Activities.Desktop.Linux.Properties;
using VALVINOR.Core.Attributes;
using Resources = Activities.Desktop.Linux.Properties.Resources;

namespace Activities.Desktop.Linux;

[SupportedOSPlatform("linux")]
[LocalizableScreenName(nameof(Resources.GetPosition_ScreenName), typeof(Resources))]
[LocalizableDescription(nameof(Resources.GetPosition_Description), typeof(Resources))]
[LocalizableOptionList(typeof(Resources), nameof(Resources.GetPosition_Option0), nameof(Resources.GetPosition_Option1))]
[LocalizableOptionsDescriptions(typeof(Resources), nameof(Resources.GetPosition_Option0_Description), nameof(Resources.GetPosition_Option1_Description))]
[PathIndex(50, 90)]
public class GetPositionActivity : LinuxDesktopBaseActivity
{
    [LocalizableScreenName(nameof(Resources.GetPosition_Position_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.GetPosition_Position_Description), typeof(Resources))]
    [IsOut(true, false)]
    public Rectangle Position { get; set; }


    public override string GetRepresentation(int? optionID)
    {
        return optionID switch
        {
            0 => Resources.GetPosition_Option0_Representation,
            1 => Resources.GetPosition_Option1_Representation,
            _ => string.Empty
        };
    }

    protected override Task ExecuteAsync()
    {
        // A null Element left by the XPath lookup raises ElementNotFoundException here, so
        // Position is never set from a missing element.
        ThrowIfElementIsNull();
        
        Position = Element.GetRectangle();
        return Task.CompletedTask;
    }
}
