using VALVINOR.Collections;
using VALVINOR.Core.Attributes;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Execute scripts class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteScriptsInParallelActivity_ScreenName), type: typeof(LocalizedStrings))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_ExecuteScriptsInParallelActivity_Representation), typeof(LocalizedStrings))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteScriptsInParallelActivity_Description), type: typeof(LocalizedStrings))]
    public sealed class ExecuteScriptsInParallelActivity : ExecuteScriptsInParallelBase
    {
        /// <summary>
        /// Gets or sets context snapshots
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteScriptsInParallelActivity_Snapshots_ScreenName), typeof(LocalizedStrings)), LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteScriptsInParallelActivity_Snapshots_Description), type: typeof(LocalizedStrings))]
        [IsOut]
        public ContextSnapshotCollection Snapshots { get; set; }
    }
}
