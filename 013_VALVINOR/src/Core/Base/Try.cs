using System.Drawing;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The try.
/// </summary>
[CanHasChilds(true)]
[NotForUser(true)]
[LocalizableScreenName(nameof(LocalizedStrings.Activities_Try_ScreenName))]
[Image(typeof(Try), "VALVINOR.BaseActivities.Icons.try.svg")]
public class Try : Activity {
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
