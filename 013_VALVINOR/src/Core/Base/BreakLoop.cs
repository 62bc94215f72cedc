/*
 * Declares a loop-break activity that does no work of its own and only affects control flow after
 * it runs.
 */
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Core.ScriptEnvironment;
using VALVINOR.Enums;

namespace VALVINOR.Core.Base
{
    [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_BreakLoop_ScreenName))]
    [LocalizablePath(nameof(Core.LocalizableHelper.Activities_BreakLoop_Path))]
    [LocalizableRepresentation(nameof(Core.LocalizableHelper.Activities_BreakLoop_Representation))]
    [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_BreakLoop_Description))]
    [Image(typeof(BreakLoop), "VALVINOR.BaseActivities.Icons.loop_break.svg")]
    [DisallowExceptionHandling(true)]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 50, 40)]
    public class BreakLoop : Activity
    {
        /// <summary>
        /// The body is empty, so running this step changes no state.
        /// </summary>
        public override void Execute(int? optionID)
        {
        }

        /// <summary>
        /// The whole effect is here: the caller of Next receives ControlAction.BreakLoop instead of
        /// the default action.
        /// </summary>
        public override ControlAction Next()
        {
            return ControlAction.BreakLoop;
        }
    }
}
