using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Container class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_Container_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_Container_Description))]
    [LocalizablePath(nameof(LocalizedStrings.Activities_Container_Path))]
    [Image(typeof(Container), "VALVINOR.BaseActivities.Icons.container.svg")]
    [CanHasChilds]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 90)]
    public class Container : Activity
    {
        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="optionID">option ID</param>
        public override void Execute(int? optionID)
        {

        }
    }
}
