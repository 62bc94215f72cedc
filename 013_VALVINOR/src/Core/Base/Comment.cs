using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Comment class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_Comment_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_Comment_Description))]
    [LocalizablePath(nameof(LocalizedStrings.Activities_ExecuteScript_Path))]
    [Image(typeof(Comment), "VALVINOR.BaseActivities.Icons.comment.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 200)]
    public class Comment : Activity
    {
        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="optionID">option ID</param>
        public override void Execute(int? optionID)
        {            
        }
    }
}
