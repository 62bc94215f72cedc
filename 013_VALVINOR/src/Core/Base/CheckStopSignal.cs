/*
 * Declares an activity for Windows and Linux whose only property of its own is the boolean output
 * NeedStop.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Check Stop Signal class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_CheckStopSignal_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_CheckStopSignal_Description)), LocalizableRepresentation(nameof(LocalizedStrings.Activities_CheckStopSignal_Representation))]
    [Attributes.LocalizablePath("Activities_Base", typeof(Properties.LocalizedStrings))]
    [Attributes.PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [Image(typeof(ExecuteScriptsInParallelActivity), "VALVINOR.BaseActivities.Icons.check_stop_signal.svg")]
    public class CheckStopSignal : Activity
    {
        /// <summary>
        /// Output flag that nothing in this class assigns, so after construction it holds the bool
        /// default of false.
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.CheckStopSignal_NeedStop_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.CheckStopSignal_NeedStop_Description))]
        [IsOut]
        public bool NeedStop { get; set; }

        /// <summary>
        /// Empty: running the activity changes no property.
        /// </summary>
        public override void Execute(int? optionID)
        {
        }
    }
}
