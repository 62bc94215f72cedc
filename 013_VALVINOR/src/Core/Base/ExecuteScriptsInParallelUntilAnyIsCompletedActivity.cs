using VALVINOR.Core.Attributes;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Execute scripts class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteScriptsInParallelUntilAnyIsCompletedActivity_ScreenName), type: typeof(LocalizedStrings))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteScriptsInParallelUntilAnyIsCompletedActivity_Description), type: typeof(LocalizedStrings))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_ExecuteScriptsInParallelUntilAnyIsCompletedActivity_Representation), typeof(LocalizedStrings))]
    public class ExecuteScriptsInParallelUntilAnyIsCompletedActivity : ExecuteScriptsInParallelBase
    {
    }
}
