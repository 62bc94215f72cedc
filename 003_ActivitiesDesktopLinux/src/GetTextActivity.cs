/*
 * Copies the text of the element found by the base pipeline into the Text output after rejecting a
 * null element.
 */
using System.Runtime.Versioning;
using System.Threading.Tasks;
using VALVINOR.Core.Attributes;
using Resources = Desktop.Core.Properties.Resources;

namespace Activities.Desktop.Linux;

[SupportedOSPlatform("linux")]
[LocalizableScreenName(nameof(Resources.GetText_ScreenName), typeof(Resources))]
[LocalizableDescription(nameof(Resources.GetText_Description), typeof(Resources))]
[LocalizableOptionList(typeof(Resources), nameof(Resources.GetText_Option0), nameof(Resources.GetText_Option1))]
[LocalizableOptionsDescriptions(typeof(Resources), nameof(Resources.GetText_Option0_Description), nameof(Resources.GetText_Option1_Description))]
[PathIndex(50, 100)]
public class GetTextActivity : LinuxDesktopBaseActivity
{
    /// <summary>
    /// Declared nullable, and the value returned by GetText is stored as is without conversion.
    /// </summary>
    [LocalizableScreenName(nameof(Resources.GetText_Text_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.GetText_Text_Description), typeof(Resources))]
    [IsOut(true, false)]
    public string? Text { get; set; }


    public override string GetRepresentation(int? optionID)
    {
        return optionID switch
        {
            0 => Resources.GetText_Option0_Representation,
            1 => Resources.GetText_Option1_Representation,
            _ => string.Empty
        };
    }

    protected override Task ExecuteAsync()
    {
        ThrowIfElementIsNull();

        Text = Element.GetText();
        return Task.CompletedTask;
    }
}
