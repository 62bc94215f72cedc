/*
 * Blocks the current thread. With option 0 the wait is Count seconds; with any other option,
 * including null, it is Count milliseconds. The wait is split into one-second sleeps, each
 * followed by a pause-or-cancel check. A single unchecked sleep then covers the remainder.
 */
using System;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Properties;
using System.Threading;

namespace VALVINOR.Core.Base;

/// <summary>
/// The sleep.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_Sleep_ScreenName))]
[LocalizableDescription(nameof(LocalizedStrings.Activities_Sleep_Description))]
[LocalizablePath(nameof(LocalizedStrings.Activities_Sleep_Path))]
[LocalizableOptionList(nameof(LocalizedStrings.Activities_Sleep_Option1), nameof(LocalizedStrings.Activities_Sleep_Option2))]
[LocalizableOptionsDescriptions(nameof(LocalizedStrings.Activities_Sleep_Option1_Description), nameof(LocalizedStrings.Activities_Sleep_Option2_Description))]
[Image(typeof(Sleep), "VALVINOR.BaseActivities.Icons.sleep.svg")]
[DisallowExceptionHandling(true)]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[PathIndex(10, 130)]
public class Sleep : Activity {
    /// <summary>
    /// One second in milliseconds. It serves both as the seconds multiplier and as the slice length
    /// between checks.
    /// </summary>
    private const int _partDurationMs = 1000;

    #region Properties

    [LocalizableScreenName(nameof(LocalizedStrings.Activities_Sleep_Count_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_Sleep_Count_Description))]
    [IsRequired(true)]
    public int Count { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// The execute by settings.
    /// </summary>
    /// <param name="optionID">
    /// The option id.
    /// </param>
    public override void Execute(int? optionID) {
        // A null optionID does not equal 0, so it takes the millisecond path. Count 3 with option
        // 0 gives 3000 ms.
        var milliseconds = optionID == 0
            ? Count * _partDurationMs
            : Count;
        // 2500 ms gives 2 whole seconds and a rest of 500. A negative total gives a non-positive
        // quotient and rest, so no sleep happens at all.
        var wholeParts = Math.DivRem(milliseconds, _partDurationMs, out var rest);

        for (var i = 0; i < wholeParts; i++)
        {
            Thread.Sleep(_partDurationMs);
            // Checks run only between whole seconds, so a pause or cancel waits up to one second.
            // The remainder sleep has no check after it.
            CheckPauseOrCancel();
        }
        // Спим "хвост"
        if (rest > 0)
            Thread.Sleep(rest);
    }

    /// <summary>
    /// Uses the same zero-or-other test as Execute, so the representation shown matches the unit
    /// applied to Count.
    /// </summary>
    public override string GetRepresentation(int? optionID) {
        return optionID == 0
            ? LocalizedStrings.Activities_Sleep_Representation_Option1
            : LocalizedStrings.Activities_Sleep_Representation_Option2;
    }

    #endregion
}
