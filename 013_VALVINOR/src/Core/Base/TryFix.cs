/*
 * Turns TryCatch into a retry loop. A failure under Try sends control to the Fix child with the
 * exception. After Fix finishes, either the failing step or the whole Try branch runs again.
 * Execute advances a private state machine from the incoming exception, and Next maps that state
 * to a control action, so the two must alternate. A Counter of 1 or more caps the total number of
 * attempts. Once the cap is spent, an InvalidOperationException wrapping the last failure is
 * thrown.
 */
using System;
using System.Collections.Generic;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Logic;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The try fix.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_TryFix_ScreenName))]
[LocalizableDescription(nameof(LocalizedStrings.Activities_TryFix_Description))]
[LocalizableRepresentation(nameof(LocalizedStrings.Activities_TryFix_Representation))]
[CanHasChilds(false)]
[Childs(typeof(Try), typeof(Fix))]
[LocalizablePath(nameof(LocalizedStrings.Activities_TryCatch_Path))]
[Image(typeof(TryFix), "VALVINOR.BaseActivities.Icons.try_fix.svg")]
[DisplayAsTree(true)]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[PathIndex(10, 70)]
public class TryFix : TryCatch
{
    #region Properties

    /// <summary>
    /// Starts true and is restored by StopTryFixAction. Only a Counter of 1 or more clears it,
    /// which turns on the attempt limit.
    /// </summary>
    private bool _infinityLoop = true;

    /// <summary>
    /// Drives both Execute and Next. Fixing means an exception was just taken and the Fix branch is
    /// due or has just finished.
    /// </summary>
    private TryFixState _currentState;

    /// <summary>
    /// Attempts left. It drops once when Try first starts and once before each limited retry.
    /// </summary>
    private int _counter;

    /// <summary>
    /// Outlives the cleared snapshot, so the final error can carry the last failure as its inner
    /// exception.
    /// </summary>
    private ScriptExceptionInfo _lastScriptException;

    /// <summary>
    /// Together with FixedContext and BranchRoots, this describes where a retry resumes. Next
    /// consumes all three into a StepByID action and then clears them.
    /// </summary>
    internal string StepFixID { get; set; }
    internal Context FixedContext { get; set; }
    internal IEnumerable<ExecutableStep> BranchRoots { get; set; }

    /// <summary>
    /// Total attempts when 1 or more. Below 1 it leaves the attempt mode unchanged.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_TryFix_Counter))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_TryFix_Counter_Description))]
    public int Counter { get; set; }

    /// <summary>
    /// True resumes at the step recorded in StepFixID. False restarts the Try branch from its
    /// beginning.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_TryFix_StartWithErrorStep_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_TryFix_StartWithErrorStep_Description))]
    public bool StartWithErrorStep { get; set; } = true;
    #endregion

    public override void Execute(int? optionID)
    {
        // Fixing is excluded so the limit is not reloaded between a failure and its retry. A
        // pending exception also skips this setup and goes straight to the Fixing path.
        if (_currentState != TryFixState.Fixing && CurrentException == null)
        {
            if (Counter >= 1)
            {
                _counter = Counter;
                _infinityLoop = false;
            }

            // Drops any snapshot from an earlier run, so TryCatch.Next-style logic cannot see a
            // stale exception.
            _currentException = null;
            _currentState = TryFixState.Starting;
        }

        if (_currentState == TryFixState.Starting)
        {
            // Counts the first run of Try as one attempt. The guard keeps the count from going
            // below zero.
            if (_counter > 0)
            {
                _counter--;
            }
            _currentState = TryFixState.Trying;
        }
        else
        {
            // Taking and clearing the property follows TryCatch.Execute, so one exception leads to
            // one Fix.
            _currentException = CurrentException;
            CurrentException = null;

            if (_currentException != null)
            {
                _currentState = TryFixState.Fixing;
                _lastScriptException = _currentException;
            }
            else
            {
                switch (_currentState)
                {
                    case TryFixState.Fixing:
                        // No attempts remain under a limit. The state is reset to defaults before
                        // the error is thrown.
                        if (_counter <= 0 && !_infinityLoop)
                        {
                            StopTryFixAction();
                            // With Counter 2: Starting takes _counter from 2 to 1. A failure and
                            // Fix take it to 0 and a retry follows. A second failure and Fix find
                            // 0 and throw here, so two attempts ran in total.
                            throw new InvalidOperationException(LocalizedStrings.Activities_TryFix_ErrorMessage, _lastScriptException?.Exception);
                        }
                        else
                        {
                            // In unlimited mode the count is not touched and every Fix leads to
                            // another retry.
                            if (_infinityLoop)
                            {
                                _currentState = TryFixState.Retry;
                            }
                            else
                            {
                                // Spends one attempt on the retry about to start.
                                _counter--;
                                _currentState = TryFixState.Retry;
                            }
                        }
                        break;
                    case TryFixState.Trying:
                    case TryFixState.Retry:
                        // In these states no exception is pending, so the loop is stopped, and the
                        // following Next returns ControlAction.Next.
                        StopTryFixAction();
                        break;
                }
            }
        }
    }

    public override ControlAction Next()
    {
        switch (_currentState)
        {
            case TryFixState.Fixing:
                // The exception info is passed as the branch argument, in the ScriptExceptionInfo
                // form that Fix.Execute checks for.
                return ControlAction.Branch<Fix>(_currentException)
                    ;
            case TryFixState.Retry:
                if (StartWithErrorStep)
                {
                    // The action is built before the three properties are cleared, so each
                    // recorded resume point serves one retry only.
                    var action = ControlAction.StepByID(StepFixID, BranchRoots, FixedContext);
                    StepFixID = null;
                    BranchRoots = null;
                    FixedContext = null;
                    return action;

                }
                else
                {
                    // Without resuming at the failed step, the whole Try branch runs again with no
                    // data.
                    return ControlAction.Branch<Try>(null);
                }
            case TryFixState.Stop:
                // Returning to Starting lets a later entry reload the attempt limit.
                _currentState = TryFixState.Starting;
                return ControlAction.Next;
            // Trying and any other state land here and run the Try branch with no data.
            default:
                return ControlAction.Branch<Try>(null);
        }
    }

    /// <summary>
    /// Clears the count and resume step and restores unlimited mode, so the next use starts from
    /// defaults. Setting Stop makes Next leave the activity.
    /// </summary>
    private void StopTryFixAction()
    {
        _counter = 0;
        StepFixID = null;
        _currentState = TryFixState.Stop;
        _infinityLoop = true;
    }
}
