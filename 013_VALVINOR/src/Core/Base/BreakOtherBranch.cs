/*
 * Declares an activity whose only effect is the control action it returns from Next, since Execute
 * leaves all state unchanged.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Прервать работу остальных веток активности.
    /// </summary>
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_BreakOtherBranch_Representation), typeof(Properties.LocalizedStrings))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_BreakOtherBranch_Description), typeof(Properties.LocalizedStrings))]
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_BreakOtherBranch_ScreenName), typeof(Properties.LocalizedStrings))]
    [LocalizablePath(nameof(LocalizedStrings.Activities_Base), typeof(Properties.LocalizedStrings))]
    [Image(typeof(ExecuteScriptsInParallelActivity), "VALVINOR.BaseActivities.Icons.break_other_branch.svg")]
    public class BreakOtherBranch : Activity
    {
        public override void Execute(int? optionID)
        {
        }

        /// <summary>
        /// Every time this step finishes, the caller of Next receives
        /// ControlAction.BreakOtherBranch in place of the default action.
        /// </summary>
        public override VALVINOR.Engine.ControlActions.ControlAction Next() => VALVINOR.Engine.ControlActions.ControlAction.BreakOtherBranch;
    }
}
