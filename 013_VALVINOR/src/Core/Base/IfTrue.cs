using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Properties;
using System.Drawing;

namespace VALVINOR.Core.Base;

/// <summary>
/// The if true.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_IfTrue_ScreenName))]
[LocalizableRepresentation(nameof(LocalizedStrings.Activities_IfTrue_Representation))]
[CanHasChilds(true)]
[NotForUser(true)]
[Image(typeof(IfTrue),"VALVINOR.BaseActivities.Icons.if_true.png")]
public class IfTrue : Activity {
    #region Methods

    /// <summary>
    /// The execute by settings.
    /// </summary>
    /// <param name="optionID">
    /// The option id.
    /// </param>
    public override void Execute(int? optionID) {
    }

    #endregion
}
