/*
 * Declares a sealed activity hidden from users that may hold children and may only be placed under
 * a Switch. Its own Execute does nothing, so its role comes from where it sits under that parent.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;
using System.Diagnostics;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Default case activity case class
    /// </summary>
    [LocalizableScreenName("Activities_DefaultCase_ScreenName", type: typeof(LocalizedStrings))]
    [LocalizableRepresentation("Activities_DefaultCase_Representation", type: typeof(LocalizedStrings))]
    [LocalizableDescription("Activities_DefaultCase_Description", type: typeof(LocalizedStrings))]
    [Attributes.LocalizablePath("Activities_DefaultCase_Path", type: typeof(LocalizedStrings))]
    [Image(typeof(DefaultCase), "VALVINOR.BaseActivities.Icons.default_case.svg")]
    [CanHasChilds]
    [OnlyForParents(typeof(Switch))]
    [NotForUser]
    public sealed class DefaultCase : Activity
    {
        /// <summary>
        /// Empty: running it changes no state.
        /// </summary>
        public override void Execute(int? optionID)
        {
        }
    }
}
