/*
 * Produces a DateTime output from one of three sources chosen by optionID: the current local time,
 * a copy of InputDateTime, or InputString parsed as text. Parsing uses the current culture when
 * Format is empty, and an exact match against Format under the invariant culture otherwise. A
 * failed parse throws ArgumentException with a localized message. GetRepresentation supplies the
 * display text for each option.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;
using System;
using System.Globalization;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Get date time class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_GetDateTime_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_GetDateTime_Description))]
    [LocalizableOptionList(new string[] { nameof(LocalizedStrings.Activities_GetDateTime_Option0), nameof(LocalizedStrings.Activities_GetDateTime_Option1), nameof(LocalizedStrings.Activities_GetDateTime_Option2) })]
    [LocalizableOptionsDescriptions(new string[] { nameof(LocalizedStrings.Activities_GetDateTime_Option0_Description), nameof(LocalizedStrings.Activities_GetDateTime_Option1_Description), nameof(LocalizedStrings.Activities_GetDateTime_Option2_Description) })]
    [PathIndex(10, 140, 10)]
    public class GetDateTime : DateTimeActivityBase
    {
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_GetDateTime_InputDateTime_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_GetDateTime_InputDateTime_Description)), Attributes.Options(1), IsRequired, IsDateTimeChooser]
        public DateTime InputDateTime { get; set; }

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_GetDateTime_InputString_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_GetDateTime_InputString_Description)), Attributes.Options(2), IsRequired]
        public string InputString { get; set; }

        // Read only for option 2, where a null or empty value switches parsing from exact matching
        // to culture-based parsing.
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_GetDateTime_Format_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_GetDateTime_Format_Description)), Attributes.Options(2)]
        public string Format { get; set; }

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_GetDateTime_Result_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_GetDateTime_Result_Description)), IsOut]
        public DateTime Result { get; set; }

        public override void Execute(int? optionID)
        {
            // A null optionID skips the switch and reaches the NotSupportedException at the end of
            // the method.
            if (optionID.HasValue)
            {
                int option = optionID.Value;

                switch (option)
                {
                    case 0:
                        // DateTime.Now returns local time, with Kind set to Local.
                        Result = DateTime.Now;
                        break;
                    case 1:
                        PropertyException.ThrowIfNull(InputDateTime, nameof(InputDateTime));

                        Result = InputDateTime;
                        break;
                    case 2:
                        PropertyException.ThrowIfNull(InputString, nameof(InputString));

                        if (string.IsNullOrEmpty(Format))
                        {
                            // TryParse uses the current culture, so the same text can parse
                            // differently or fail under different regional settings; a false
                            // return becomes ArgumentException.
                            if (!DateTime.TryParse(InputString, CultureInfo.CurrentCulture, out DateTime parsed))
                            {
                                throw new ArgumentException(LocalizedStrings.Error_DateTimeParse);
                            }

                            Result = parsed;
                        }
                        else
                        {
                            // The text must match Format exactly under the invariant culture: with
                            // "HH:mm", "07:30" parses but "07.30" fails. Because
                            // DateTimeStyles.None is used, a format with no date part takes the
                            // current date.
                            if (!DateTime.TryParseExact(InputString, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedExact))
                            {
                                throw new ArgumentException(LocalizedStrings.Error_IncorrectDateTimeFormat);
                            }

                            Result = parsedExact;
                        }
                        break;
                    default:
                        // Options other than 0, 1 and 2 are rejected here.
                        throw new NotSupportedException();
                }
                return;
            }

            throw new NotSupportedException();
        }

        public override string GetRepresentation(int? optionID)
        {
            // A null option is shown like option 0, whereas Execute throws for it; other unknown
            // options give an empty string.
            switch (optionID)
            {
                case null:
                case 0:
                    return LocalizedStrings.Activities_GetDateTime_Option0_Representation;
                case 1:
                    return LocalizedStrings.Activities_GetDateTime_Option1_Representation;
                case 2:
                    return LocalizedStrings.Activities_GetDateTime_Option2_Representation;
                default:
                    return string.Empty;
            }
        }
    }
}
