/*
 * Routes between the Try and Catch children using an exception left in CurrentException. Execute
 * moves that value into a protected field and clears the property, so each exception is consumed
 * once. Next then branches to Try when nothing was pending. Otherwise it branches to Catch,
 * passing the exception info as branch data.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The try catch.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_TryCatch_ScreenName))]
[LocalizableDescription(nameof(LocalizedStrings.Activities_TryCatch_Description))]
[CanHasChilds(false)]
[Childs(typeof(Try), typeof(Catch), typeof(Finally))]
[LocalizablePath(nameof(LocalizedStrings.Activities_TryCatch_Path))]
[Image(typeof(TryCatch), "VALVINOR.BaseActivities.Icons.try_catch.svg")]
[DisallowExceptionHandling(true)]
[DisplayAsTree(true)]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[PathIndex(10, 60)]
public class TryCatch : Activity {
    /// <summary>
    /// Snapshot taken in Execute and read in Next. TryFix also writes it directly.
    /// </summary>
    protected ScriptExceptionInfo _currentException;
    /// <summary>
    /// Internal, so it is set from elsewhere in the assembly. It is read once per Execute.
    /// </summary>
    internal ScriptExceptionInfo CurrentException { get; set; }

    /// <summary>
    /// The execute by settings.
    /// </summary>
    /// <param name="optionID">
    /// The option id.
    /// </param>
    public override void Execute(int? optionID) {
        _currentException = CurrentException;

        // Clearing it means the next Execute sees null unless a new exception is recorded, so the
        // following Next goes back to Try.
        CurrentException = null;
    }

    public override ControlAction Next() {
        if (_currentException == null) {
            return ControlAction.Branch<Try>(null);
        }
        
        // The exception info travels as the branch argument to Catch.
        return ControlAction.Branch<Catch>(_currentException);
    }
}
