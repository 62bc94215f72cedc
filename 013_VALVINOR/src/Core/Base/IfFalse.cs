using System.Drawing;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The if false.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_IfFalse_ScreenName))]
[LocalizableRepresentation(nameof(LocalizedStrings.Activities_IfFalse_Representation))]
[CanHasChilds(true)]
[NotForUser(true)]
[Image(typeof(IfFalse), "VALVINOR.BaseActivities.Icons.if_false.png")]
public class IfFalse : Activity {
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
