/*
 * Declares a two-way branch whose decision is made in Next, not in Execute. A true Condition
 * selects the IfTrue child. A false one hands off to ElseIf or IfFalse. No data is passed to
 * either branch.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;
using VALVINOR.Core.Base;
#pragma warning disable CS0618

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// The if structure.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_If_ScreenName))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_If_Representation))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_If_Description))]
    [Childs(typeof(IfTrue),typeof(IfFalse))]
    [CanHasChilds(typeof(ElseIf))]
    [LocalizablePath(nameof(LocalizedStrings.Activities_If_Path))]
    [Image(typeof(If), "VALVINOR.BaseActivities.Icons.if.svg")]
    [DisplayAsTree(true)]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 30)]
    public class If : Activity
    {
        #region Properties

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_If_Condition_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_If_Condition_Description))]
        [IsRequired(true)]
        public bool Condition { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The body is empty. The activity only acts through the control action returned by Next.
        /// </summary>
        public override void Execute(int? optionID)
        {
        }

        /// <summary>
        /// Condition is read on each call rather than cached. Its value when Next runs decides the
        /// branch.
        /// </summary>
        public override ControlAction Next() {
            if (Condition)
            {
                return ControlAction.Branch<IfTrue>(null);
            }

            // The two type arguments name ElseIf and IfFalse as candidates. Picking between them
            // is left to ControlAction.Branch.
            return ControlAction.Branch<ElseIf,IfFalse>(null);
        }

        #endregion
    }
}
