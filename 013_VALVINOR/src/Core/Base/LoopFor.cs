/*
 * Counts an integer from From to To inclusive, stepping by one up or down, and publishes each
 * value through Index. Execute advances a private counter. Next compares the counter with To and
 * returns Default while it is still in range. Once the counter passes To, Next calls Reset and
 * returns ControlAction.Next, so a later entry starts again from From. The fields carry the loop
 * position between the calls.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;
using System;
using VALVINOR.Core.Base;
#pragma warning disable CS0618

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// The loop for.
    /// </summary>
    [IsLoop(true)]
    [CanHasChilds(true)]
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopFor_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopFor_Description))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_LoopFor_Representation))]
    [LocalizablePath(nameof(LocalizedStrings.Activities_LoopFor_Path))]
    [Image(typeof(LoopFor), "VALVINOR.BaseActivities.Icons.loop_for.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 50, 10)]
    public class LoopFor : Activity, IResettableActivity {
        #region Private fields

        /// <summary>
        /// False after construction and after Reset. It tells Execute whether to seed the counter
        /// from From or to step it.
        /// </summary>
        private bool _hasStarted;
        /// <summary>
        /// Set only on the first pass. Changing From or To mid-loop does not flip the direction
        /// until the loop is reset.
        /// </summary>
        private bool _isReversed;
        private int _currentIndex;

        #endregion

        #region Properties

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopFor_From_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopFor_From_Description))]
        [IsRequired(true)]
        public int From { get; set; }

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopFor_To_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopFor_To_Description))]
        [IsRequired(true)]
        public int To { get; set; }

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopFor_Index_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopFor_Index_Description))]
        [IsRequired(true)]
        [IsOut(isOut: true, createDynamic: true)]
        public int Index { get; set; }

        #endregion
        
        #region Methods

        /// <summary>
        /// The execute by settings.
        /// </summary>
        /// <param name="optionID">
        /// The option id.
        /// </param>
        public override void Execute(int? optionID)
        {
            if (!_hasStarted) {
                _currentIndex = From;
                // From equal to To counts upward, so a range of 5 to 5 still runs one pass.
                _isReversed = From > To;
                _hasStarted = true;
            } else {
                var step = _isReversed ? -1 : 1;
                _currentIndex += step;
            }

            // The final Execute also writes Index, so it ends one step past To. From 1 and To 3
            // give 1, 2, 3, then 4, and the check in Next then ends the loop.
            Index = _currentIndex;
        }

        public override ControlAction Next()
        {
            // To is re-read on every check and the bound is inclusive. For a reversed range of 3
            // to 1 the values 3, 2 and 1 stay in the loop, and 0 leaves it.
            var inLoop = _isReversed ? _currentIndex >= To : _currentIndex <= To;

            if (!inLoop) {
                Reset();
                return ControlAction.Next;
            }
            
            return ControlAction.Default;
        }
        
        /// <summary>
        /// Only clears the started flag. The next Execute re-seeds both the counter and the
        /// direction.
        /// </summary>
        public void Reset()
        {
            _hasStarted = false;
        }

        #endregion
    }
}
