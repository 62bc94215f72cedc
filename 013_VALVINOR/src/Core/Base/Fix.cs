/*
 * Copies details of an exception into three output properties. Execute looks at BranchData. If it
 * holds a ScriptExceptionInfo, the wrapped exception supplies the full message, the stack trace
 * and the source. Otherwise Message, StackTrace and Source keep the values they already had.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Engine.Helper;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The fix.
/// </summary>
[CanHasChilds(true)]
[NotForUser(true)]
[LocalizableScreenName(nameof(LocalizedStrings.Activities_Fix_ScreenName))]
[LocalizableRepresentation(nameof(LocalizedStrings.Activities_Fix_Representation))]
[Image(typeof(Fix), "VALVINOR.BaseActivities.Icons.fix.svg")]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
public class Fix : Activity {
    #region Properties

    /// <summary>
    /// Filled only by Execute when exception info is present. It holds the text from
    /// GetFullMessage, not just the exception's own Message.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_Catch_Message_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_Catch_Message_Description))]
    [IsOut(isOut: true, createDynamic: false)]
    public string Message { get; set; }

    [LocalizableScreenName(nameof(LocalizedStrings.Activities_Catch_StackTrace_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_Catch_StackTrace_Description))]
    [IsOut(isOut: true, createDynamic: false)]
    public string StackTrace { get; set; }

    [LocalizableScreenName(nameof(LocalizedStrings.Activities_Catch_Source_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_Catch_Source_Description))]
    [IsOut(isOut: true, createDynamic: false)]
    public string Source { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// The execute by settings.
    /// </summary>
    /// <param name="optionID">
    /// The option id.
    /// </param>
    public override void Execute(int? optionID) {
        // The type pattern also rejects null branch data, so nothing is written unless a
        // ScriptExceptionInfo arrives.
        if (BranchData is ScriptExceptionInfo exceptionInfo) {
            var exception = exceptionInfo.Exception;

            Message = exception.GetFullMessage();
            // StackTrace and Source are copied as they are. Either can be null, for example for an
            // exception object that was never thrown.
            StackTrace = exception.StackTrace;
            Source = exception.Source;
        }
    }

    #endregion

}
