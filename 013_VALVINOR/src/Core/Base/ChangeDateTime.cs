/*
 * Shifts one date-time by a whole number of calendar or clock units and writes the shifted value
 * to the Result output. Execute ignores optionID and picks the DateTime Add method that matches
 * Unit, passing Value to it. With the defaults (Day, 1), the input moves one day forward.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;
using System;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Change date time class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ChangeDateTime_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_ChangeDateTime_Description)), LocalizableRepresentation(nameof(LocalizedStrings.Activities_ChangeDateTime_Representation))]
    [PathIndex(10, 140, 20)]
    public class ChangeDateTime : DateTimeActivityBase
    {
        /// <summary>
        /// Required input that is never modified; every run computes Result from it afresh.
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ChangeDateTime_InputDateTime_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_ChangeDateTime_InputDateTime_Description)), IsRequired, IsDateTimeChooser]
        public DateTime InputDateTime { get; set; }

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ChangeDateTime_Unit_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_ChangeDateTime_Unit_Description))]
        public Enums.DateTimeUnit Unit { get; set; } = Enums.DateTimeUnit.Day;

        /// <summary>
        /// Signed amount: a negative number moves the date backwards, and zero copies the input
        /// unchanged.
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ChangeDateTime_Value_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_ChangeDateTime_Value_Description))]
        public int Value { get; set; } = 1;

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ChangeDateTime_Result_ScreenName)), LocalizableDescription(nameof(LocalizedStrings.Activities_ChangeDateTime_Result_Description)), IsOut]
        public DateTime Result { get; set; }

        public override void Execute(int? optionID)
        {
            // A Unit value outside the seven handled cases matches no branch and leaves Result at
            // whatever it held before. Every Add call throws ArgumentOutOfRangeException if the
            // result falls outside the DateTime range.
            switch (Unit)
            {
                case Enums.DateTimeUnit.Year:
                    Result = InputDateTime.AddYears(Value);
                    break;
                case Enums.DateTimeUnit.Month:
                    // AddMonths keeps the day of month but clamps it to the target month's length,
                    // so day 31 plus one month gives the last day of a 30-day month.
                    Result = InputDateTime.AddMonths(Value);
                    break;
                case Enums.DateTimeUnit.Day:
                    Result = InputDateTime.AddDays(Value);
                    break;
                case Enums.DateTimeUnit.Hour:
                    Result = InputDateTime.AddHours(Value);
                    break;
                case Enums.DateTimeUnit.Minute:
                    Result = InputDateTime.AddMinutes(Value);
                    break;
                case Enums.DateTimeUnit.Second:
                    Result = InputDateTime.AddSeconds(Value);
                    break;
                case Enums.DateTimeUnit.Millisecond:
                    Result = InputDateTime.AddMilliseconds(Value);
                    break;
            }
        }
    }
}
