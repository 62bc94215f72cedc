/*
 * Reports as a bool in Result whether the base pipeline produced an element.
 */
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Activities.Desktop.Linux.Properties;
using VALVINOR.Core.Attributes;
using Resources = Activities.Desktop.Linux.Properties.Resources;

namespace Activities.Desktop.Linux;

[SupportedOSPlatform("linux")]
[LocalizableScreenName(nameof(Resources.ElementExist_ScreenName), typeof(Resources))]
[LocalizableRepresentation(nameof(Resources.ElementExist_Representation), typeof(Resources))]
[LocalizableDescription(nameof(Resources.ElementExist_Description), typeof(Resources))]
[LocalizableOptionList(typeof(Resources), nameof(Resources.GetPosition_Option0))]
[PathIndex(50, 40)]
public class ElementExistActivity : LinuxDesktopBaseActivity
{
    [LocalizableScreenName(nameof(Resources.ElementExist_Result_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.ElementExist_Result_Description), typeof(Resources))]
    [IsOut(true, false)]
    public bool Result { get; set; }

    /// <summary>
    /// There is no ThrowIfElementIsNull call here, so a null Element left by the XPath lookup
    /// becomes Result = false instead of an exception.
    /// </summary>
    protected override Task ExecuteAsync()
    {
        Result = Element is not null;
        return Task.CompletedTask;
    }
}
