/*
 * Ends the current run of steps by having Next return ControlAction.Return. Execute, inherited
 * from ReturnBase, does nothing.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The return
/// </summary>
 [LocalizableScreenName(nameof(LocalizedStrings.Activities_Return_ScreenName))]
 [LocalizableDescription(nameof(LocalizedStrings.Activities_Return_Description))]
 [LocalizableRepresentation(nameof(LocalizedStrings.Activities_Return_Representation), typeof(LocalizedStrings))]
 [PathIndex(10, 120)]
 public class Return : ReturnBase {
    /// <summary>
    /// The returned action is the only difference from ReturnFromContainer.
    /// </summary>
    public override ControlAction Next() => ControlAction.Return;
}
