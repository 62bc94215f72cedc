/*
 * Declares a log-writing activity with a message Text and a Level that defaults to LogLevel.Info.
 * Execute has an empty body, so running it changes nothing here. Text and Level are plain settable
 * inputs.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The write log.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_WriteLog_ScreenName))]
[LocalizableRepresentation(nameof(LocalizedStrings.Activities_WriteLog_Representation))]
[LocalizableDescription(nameof(LocalizedStrings.Activities_WriteLog_Description))]
[LocalizablePath(nameof(LocalizedStrings.Activities_ExecuteScript_Path))]
[Image(typeof(WriteLog), "VALVINOR.BaseActivities.Icons.write_log.svg")]
[DisallowExceptionHandling(true)]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[PathIndex(10, 190)]
public class WriteLog : Activity {
    #region Properties

    /// <summary>
    /// Not marked IsRequired, so it may be left unset and stay null.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_WriteLog_Text_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_WriteLog_Text_Description))]
    public string Text { get; set; }

    /// <summary>
    /// Initialised to Info, so a new instance carries that level until it is set.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_WriteLog_Level_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_WriteLog_Level_Description))]
    public LogLevel Level { get; set; } = LogLevel.Info;

    #endregion

    #region Methods

    /// <summary>
    /// The execute by settings.
    /// </summary>
    /// <param name="optionID">
    /// The option id.
    /// </param>
    public override void Execute(int? optionID) {
        
    }
    #endregion
}
