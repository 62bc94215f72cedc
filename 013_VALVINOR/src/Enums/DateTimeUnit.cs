namespace VALVINOR.Enums;

/// <summary>
/// Unit of a date and time difference or shift.
/// </summary>
public enum DateTimeUnit
{
    Year,
    Month,
    Day,
    Hour,
    Minute,
    Second,
    Millisecond
}
