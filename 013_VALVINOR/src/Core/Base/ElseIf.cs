/*
 * Provides a conditional branch that may only follow an IfTrue or another ElseIf, and may only be
 * followed by another ElseIf or an IfFalse. Execute does nothing, and the branch decision is made
 * in Next from Condition.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Conditional else if class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ElseIf_ScreenName))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_ElseIf_Representation))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_ElseIf_Description))]
    [Attributes.LocalizablePath(nameof(LocalizedStrings.Activities_If_Path))]
    [Image(typeof(If), "VALVINOR.BaseActivities.Icons.else_if.svg")]
    [CanHasChilds]
    [AllowedPrecedingSiblings(typeof(IfTrue), typeof(ElseIf))]
    [AllowedSubsequentSiblings(typeof(ElseIf), typeof(IfFalse))]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 40)]
    public class ElseIf : Activity
    {
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_If_Condition_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_If_Condition_Description)), IsRequired]
        public bool Condition { get; set; }

        public override void Execute(int? optionID)
        {
            
        }

        public override ControlAction Next()
        {
            // A false Condition returns Next, the value that ExecuteScriptsInParallelBase
            // documents as not jumping into children; a true Condition returns Default.
            return !Condition ? ControlAction.Next : ControlAction.Default;
        }
    }
}
