/*
 * Repeats while Condition is true and counts passes in Counter. Execute only increments a private
 * count. Next checks Condition: true returns Default, false resets the count and returns
 * ControlAction.Next. When Execute precedes Next, a Condition that is false from the start still
 * leaves Counter at 1, because Execute has already counted that pass.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;
using VALVINOR.Core.Base;
#pragma warning disable CS0618

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// The loop while.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopWhile_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopWhile_Description))]
    [IsLoop(true)]
    [CanHasChilds(true)]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_LoopWhile_Representation))]
    [LocalizablePath(nameof(LocalizedStrings.Activities_LoopWhile_Path))]
    [Image(typeof(LoopWhile), "VALVINOR.BaseActivities.Icons.loop_while.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 50, 20)]
    public class LoopWhile : Activity, IResettableActivity {
        #region Properties

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopWhile_Condition_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopWhile_Condition_Description))]
        [IsRequired(true)]
        public bool Condition { get; set; }

        /// <summary>
        /// An output that mirrors the private count after every Execute.
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopWhile_Counter_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopWhile_Counter_Description))]
        [IsOut(isOut: true, createDynamic: true)]
        public int Counter { get; set; }

        #endregion

        /// <summary>
        /// Survives between passes and is cleared only by Reset.
        /// </summary>
        private int _currentIndex;

        #region Methods

        /// <summary>
        /// The execute by settings.
        /// </summary>
        /// <param name="optionID">
        /// The option id.
        /// </param>
        public override void Execute(int? optionID)
        {
            // Pre-increment gives 1 on the first pass and 2 on the second, and so on until Reset.
            Counter = ++_currentIndex;
        }

        public override ControlAction Next() {
            // Condition is evaluated on each call, not cached.
            if (Condition)
                return ControlAction.Default;
            // Clearing the count before leaving lets a later entry start again from 1.
            Reset();
            return ControlAction.Next;
        }

        public void Reset()
        {
            _currentIndex = 0;
        }

        #endregion
    }
}
