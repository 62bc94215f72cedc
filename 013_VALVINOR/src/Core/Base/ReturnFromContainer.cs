/*
 * Has Next return ControlAction.ReturnFromContainer. The empty Execute comes from ReturnBase,
 * which also supplies the icon, path and exception-handling attributes shared with Return.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The return from container.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_ReturnFromContainer_ScreenName))]
[LocalizableDescription(nameof(LocalizedStrings.Activities_ReturnFromContainer_Description))]
[LocalizableRepresentation(nameof(LocalizedStrings.Activities_ReturnFromContainer_Representation), typeof(LocalizedStrings))]
[PathIndex(10, 121)]
public class ReturnFromContainer : ReturnBase {
    /// <summary>
    /// How this differs from a plain Return is decided by whatever handles the returned action.
    /// </summary>
    public override ControlAction Next() => ControlAction.ReturnFromContainer;
}
