/*
 * Walks one item per Execute over an IEnumerable, the rows of a DataTable, or the cells of a
 * DataRow. Each item goes to Iterator and its one-based position to Counter. The enumerator is
 * created lazily on the first Execute and kept in a field. When MoveNext fails, Execute calls
 * Reset, which disposes and clears it. Next treats a null enumerator as the end and returns
 * ControlAction.Next. While an enumerator is held, Next returns Default.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using VALVINOR.Core.Base;
#pragma warning disable CS0618

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// The loop for each.
    /// </summary>
    [IsLoop(true)]
    [CanHasChilds(true)]
    [PathIndex(10, 50, 30)]
    [Image(typeof(LoopForEach), "VALVINOR.BaseActivities.Icons.loop_foreach.svg")]
    [LocalizablePath(nameof(LocalizedStrings.Activities_LoopForEach_Path))]
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopForEach_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopForEach_Description))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_LoopForEach_Representation))]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    public class LoopForEach : Activity, IResettableActivity {
        #region Private fields

        /// <summary>
        /// Null means no pass is in progress. It is the only state Next checks.
        /// </summary>
        private IEnumerator _enumerator;
        /// <summary>
        /// Incremented before each item is published, so the first item gets 1.
        /// </summary>
        private int _currentIndex;

        #endregion

        #region Properties

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopForEach_Collection_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopForEach_Collection_Description))]
        [IsRequired(true)]
        public object Collection { get; set; }

        [IsRequired(true)]
        [IsOut(true, true)]
        [IsDynamicType(nameof(Collection))]
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopForEach_Iterator_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopForEach_Iterator_Description))]
        public object Iterator { get; set; }

        [IsOut(true, true)]
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_LoopForEach_Counter_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_LoopForEach_Counter_Description))]
        public int Counter { get; set; }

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
            // Collection is read only when a pass starts. Reassigning it mid-loop has no effect
            // until Reset clears the enumerator.
            if (_enumerator == null) {
                switch (Collection) {
                    // This case is checked first, so any IEnumerable is enumerated directly. That
                    // includes a string: "ab" yields the chars 'a' then 'b'.
                    case IEnumerable collection:
                        _enumerator = collection.GetEnumerator();
                        break;
                    // DataTable does not implement IEnumerable, so its rows are enumerated through
                    // Rows.
                    case DataTable dataTable:
                        _enumerator = dataTable.Rows.GetEnumerator();
                        break;
                    // ItemArray gives the row's cell values as an array, enumerated in column
                    // order.
                    case DataRow dataRow:
                        _enumerator = dataRow.ItemArray.GetEnumerator();
                        break;
                    // Null matches no type pattern, so a null Collection also ends here and raises
                    // a PropertyException naming Collection.
                    default:
                        throw new PropertyException(nameof(Collection), LocalizedStrings.Activities_LoopForEach_CollectionException);
                }
            }
            
            // For an empty collection the first MoveNext fails. Reset then runs at once, and
            // Counter is set to 0.
            if (_enumerator.MoveNext()) {
                _currentIndex++;
                Iterator = _enumerator.Current;
            } else {
                // Reset clears the enumerator, which is the signal Next uses to leave the loop. It
                // also sets Iterator back to null.
                Reset();
            }

            // A three-item collection gives Counter 1, 2 and 3. The call that exhausts the
            // enumerator then gives 0.
            Counter = _currentIndex;
        }

        public override ControlAction Next()
        {
            // Becomes null only after an Execute exhausts the enumerator, so the decision depends
            // on Execute having run for this pass.
            if (_enumerator == null)
                return ControlAction.Next;
            return ControlAction.Default;
        }

        /// <summary>
        /// Also reachable through IResettableActivity. Enumerators that implement IDisposable, such
        /// as generic ones, are disposed before the reference is dropped.
        /// </summary>
        public void Reset() {
            _currentIndex = 0;
            Iterator = null;
            (_enumerator as System.IDisposable)?.Dispose();
            _enumerator = null;
        }

        #endregion
    }
}
