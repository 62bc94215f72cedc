using VALVINOR.Core.Attributes;
using VALVINOR.Core.Base;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Base class for date time activities.
    /// </summary>
    [LocalizablePath(nameof(LocalizedStrings.Activities_DateTime_Path))]
    [Image(typeof(DateTimeActivityBase), "VALVINOR.BaseActivities.Icons.dateTime.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    public abstract class DateTimeActivityBase : Activity
    {
    }
}
