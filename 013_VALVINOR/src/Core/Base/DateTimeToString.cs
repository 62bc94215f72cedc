/*
 * Formats InputDateTime as text with DateTime.ToString(format) and exposes the text as Result.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Date time to string class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_DateTimeToString_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_DateTimeToString_Description)), LocalizableRepresentation(nameof(LocalizedStrings.Activities_DateTimeToString_Representation))]
    [PathIndex(10, 140, 40)]
    public class DateTimeToString : DateTimeActivityBase
    {
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_DateTimeToString_InputDateTime_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_DateTimeToString_InputDateTime_Description)), IsRequired, IsDateTimeChooser]
        public System.DateTime InputDateTime { get; set; }

        /// <summary>
        /// Standard or custom .NET date-time format string, applied with the current culture. A
        /// null or empty value gives the general "G" form, and an invalid one makes ToString throw
        /// FormatException.
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_DateTimeToString_Format_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_DateTimeToString_Format_Description))]
        public string Format { get; set; }

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_DateTimeToString_Result_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_DateTimeToString_Result_Description)), IsOut]
        public string Result { get; set; }

        public override void Execute(int? optionID)
        {
            // optionID is ignored, and the text is recomputed on every run.
            Result = InputDateTime.ToString(Format);
        }
    }
}
