/*
 * Defines a loop-control activity that does nothing when executed and hands the engine a
 * ContinueLoop control action from Next.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Continue loop class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ContinueLoop_ScreenName)), LocalizablePath(nameof(LocalizedStrings.Activities_ContinueLoop_Path)), LocalizableRepresentation(nameof(LocalizedStrings.Activities_ContinueLoop_Representation)), LocalizableDescription(nameof(LocalizedStrings.Activities_ContinueLoop_Description))]
    [Image(typeof(ContinueLoop), "VALVINOR.BaseActivities.Icons.loop_continue.svg")]
    [DisallowExceptionHandling]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 50, 50)]
    public class ContinueLoop : Activity
    {
        /// <summary>
        /// No work is done here; the effect of the activity comes only from Next.
        /// </summary>
        public override void Execute(int? optionID)
        {

        }

        /// <summary>
        /// Returns ContinueLoop on every call, regardless of any property or option.
        /// </summary>
        public override Engine.ControlActions.ControlAction Next()
        {
            return Engine.ControlActions.ControlAction.ContinueLoop;
        }
    }
}
