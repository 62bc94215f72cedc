/*
 * Signals a smooth stop to the engine. Execute does nothing, and Next always returns
 * ControlAction.SmoothStop.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The smooth stop.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_SmoothStop_ScreenName))]
[LocalizableDescription(nameof(LocalizedStrings.Activities_SmoothStop_Description))]
[LocalizableRepresentation(nameof(LocalizedStrings.Activities_SmoothStop_Representation))]
[LocalizablePath(nameof(LocalizedStrings.Activities_Base), typeof(LocalizedStrings))]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[Image(typeof(ExecuteScriptsInParallelActivity), "VALVINOR.BaseActivities.Icons.smooth_stop.svg")]
public class SmoothStop : Activity {
    #region Methods

    /// <summary>
    /// The execute by settings.
    /// </summary>
    /// <param name="optionID">
    /// The option id.
    /// </param>
    public override void Execute(int? optionID) {
    }

    /// <summary>
    /// The stop is requested only through this returned action. What a smooth stop does differently
    /// is up to the code that receives it.
    /// </summary>
    public override ControlAction Next() => ControlAction.SmoothStop;

    #endregion
}
