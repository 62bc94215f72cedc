/*
 * Declares an activity for Windows and Linux that is hidden from users, may hold children, and
 * does nothing when executed.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Finally block class
    /// </summary>
    [CanHasChilds]
    [NotForUser]
    [LocalizableScreenName("Activities_Finally_ScreenName")]
    [Image(typeof(Try), "VALVINOR.BaseActivities.Icons.finally.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    public class Finally : Activity
    {
        /// <summary>
        /// Empty: running it changes no state.
        /// </summary>
        public override void Execute(int? optionID)
        {

        }
    }
}
