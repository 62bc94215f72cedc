using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The return
/// </summary>
[LocalizablePath(nameof(LocalizedStrings.Activities_Return_Path), typeof(LocalizedStrings))]
[Image(typeof(ReturnBase), "VALVINOR.BaseActivities.Icons.return.svg")]
[DisallowExceptionHandling(true)]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
public abstract class ReturnBase : Activity
{
    #region Methods

    /// <summary>
    /// The execute by settings.
    /// </summary>
    /// <param name="optionID">
    /// The option id.
    /// </param>
    public override void Execute(int? optionID)
    {
    }

    #endregion
}
