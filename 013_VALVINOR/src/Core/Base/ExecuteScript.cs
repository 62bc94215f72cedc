using System.IO;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Execute script class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteScript_ScreenName), typeof(LocalizedStrings))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_ExecuteScript_Representation), typeof(LocalizedStrings))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteScript_Description), typeof(LocalizedStrings))]
    [Attributes.LocalizablePath(nameof(LocalizedStrings.Activities_ExecuteScript_Path), type: typeof(LocalizedStrings))]
    [Image(typeof(ExecuteScript), "VALVINOR.BaseActivities.Icons.execute_script.svg")]
    [DisallowExceptionHandling]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 100)]
    [SuggestedForFileTypes("FilePath", new[] { ".evvivio" }, Priority = 100)]
    public class ExecuteScript : Activity
    {
        /// <summary>
        /// Gets or sets string of script path that has to be executed.
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteScript_FilePath_ScreenName), typeof(LocalizedStrings)), LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteScript_FilePath_Description), typeof(LocalizedStrings))]
        [IsFilePathChooser(FileType.File)]
        [IsRequired]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets expression arguments for arguments (variables) in script.
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteScript_Parameters_ScreenName), typeof(LocalizedStrings)), LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteScript_Parameters_Description), typeof(LocalizedStrings))]
        public ExpressionArguments Parameters { get; set; }

        /// <summary>
        /// Gets or sets timeout
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteScript_Timeout_ScreenName), typeof(LocalizedStrings)), LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteScript_Timeout_Description), typeof(LocalizedStrings))]
        public int Timeout { get; set; }

        /// <summary>
        /// Run Activity
        /// </summary>
        public override void Execute(int? optionID)
        {

        }
    }
}
