/*
 * Measures the distance between two date-times in a chosen unit and writes it to Result. Option 0
 * gives an unsigned distance and option 1 a signed one, both through CalculateDifference. That
 * method works on the absolute TimeSpan and picks the sign separately. Year and month counts come
 * from turning the span into a calendar date counted from DateTime tick 0, while smaller units
 * read the TimeSpan directly. GetRepresentation returns the text that matches each of the two
 * options.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;
using System;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Compare date times class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_CompareDateTimes_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_CompareDateTimes_Description)), LocalizableRepresentation(nameof(LocalizedStrings.Activities_CompareDateTimes_Representation))]
    [LocalizableOptionList(new string[] { nameof(LocalizedStrings.Activities_CompareDateTimes_Option0), nameof(LocalizedStrings.Activities_CompareDateTimes_Option1) })]
    [LocalizableOptionsDescriptions(new string[] { nameof(LocalizedStrings.Activities_CompareDateTimes_Option0_Description), nameof(LocalizedStrings.Activities_CompareDateTimes_Option1_Description) })]
    [PathIndex(10, 140, 30)]
    public class CompareDateTimes : DateTimeActivityBase
    {
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_CompareDateTimes_FirstDateTime_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_CompareDateTimes_FirstDateTime_Description)), IsRequired, IsDateTimeChooser, Attributes.Options(0, 1)]
        public DateTime FirstDateTime { get; set; }

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_CompareDateTimes_SecondDateTime_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_CompareDateTimes_SecondDateTime_Description)), IsRequired, IsDateTimeChooser, Attributes.Options(0, 1)]
        public DateTime SecondDateTime { get; set; }

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_CompareDateTimes_Unit_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_CompareDateTimes_Unit_Description)), Attributes.Options(0, 1)]
        public Enums.DateTimeUnit Unit { get; set; } = Enums.DateTimeUnit.Day;

        // When true, Month and the sub-day units give the whole span in that unit; when false they
        // give only that component, for example Hour in 0–23. Year ignores this flag.
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_CompareDateTimes_InTotal_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_CompareDateTimes_InTotal_Description)), Attributes.Options(0, 1)]
        public bool InTotal { get; set; } = true;

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_CompareDateTimes_Result_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_CompareDateTimes_Result_Description)), IsOut, Attributes.Options(0, 1)]
        public long Result { get; set; }

        public override void Execute(int? optionID)
        {
            // A null option and any option other than 0 or 1 both throw ArgumentException, with
            // the parameter name as its message.
            if (!optionID.HasValue)
                throw new ArgumentException(nameof(optionID));

            switch (optionID.Value)
            {
                case 0:
                    Result = CalculateDifference(true);
                    break;
                case 1:
                    Result = CalculateDifference(false);
                    break;
                default:
                    throw new ArgumentException(nameof(optionID));
            }
        }

        private long CalculateDifference(bool isByModule)
        {
            // Subtracts the earlier value from the later one, so diffTime is never negative and
            // the order of the inputs affects only the sign chosen below.
            TimeSpan diffTime = (SecondDateTime >= FirstDateTime ? SecondDateTime : FirstDateTime).Subtract(SecondDateTime >= FirstDateTime ? FirstDateTime : SecondDateTime);

            // Adding the span to tick 0 (day 1 of year 1) turns it into a calendar position. A
            // 439-day span passes year 1's 365 days and lands on day 75 of year 2, which falls in
            // month 3, so years = 1 and Month - 1 = 2.
            DateTime dateTime = new DateTime(0) + diffTime;

            int years = dateTime.Year - 1;

            // Option 0 always uses +1. Option 1 uses -1 when FirstDateTime is equal to or earlier
            // than SecondDateTime, so a later second value gives a negative result; equal inputs
            // give 0 either way.
            int direction = (!isByModule && FirstDateTime <= SecondDateTime) ? -1 : 1;

            switch (Unit)
            {
                case Enums.DateTimeUnit.Year:
                    Result = years * direction;
                    break;
                case Enums.DateTimeUnit.Month:
                    // For the 439-day span, InTotal gives 12 * 1 + 2 = 14 and otherwise 2.
                    Result = ((InTotal ? 12 * years : 0) + (dateTime.Month - 1)) * direction;
                    break;
                case Enums.DateTimeUnit.Day:
                    // TimeSpan.Days is the whole-day part, which for a non-negative span equals
                    // the truncated TotalDays, so both branches give 439 for that span.
                    Result = (InTotal ? (long)diffTime.TotalDays : diffTime.Days) * direction;
                    break;
                case Enums.DateTimeUnit.Hour:
                    Result = (InTotal ? (long)diffTime.TotalHours : diffTime.Hours) * direction;
                    break;
                case Enums.DateTimeUnit.Minute:
                    Result = (InTotal ? (long)diffTime.TotalMinutes : diffTime.Minutes) * direction;
                    break;
                case Enums.DateTimeUnit.Second:
                    Result = (InTotal ? (long)diffTime.TotalSeconds : diffTime.Seconds) * direction;
                    break;
                case Enums.DateTimeUnit.Millisecond:
                    Result = (InTotal ? (long)diffTime.TotalMilliseconds : diffTime.Milliseconds) * direction;
                    break;
            }

            // For an unhandled Unit, this returns the previous Result unchanged, and Execute
            // assigns that same value again.
            return Result;
        }

        public override string GetRepresentation(int? optionID)
        {
            // Unlike Execute, a null or unknown option does not throw here and yields an empty
            // string.
            switch (optionID)
            {
                case 0:
                    return LocalizedStrings.Activities_CompareDateTimes_Representation_Module;
                case 1:
                    return LocalizedStrings.Activities_CompareDateTimes_Representation;
                default:
                    return string.Empty;
            }
        }
    }
}
