/*
 * Implements one branch test inside a Switch. Execute compares Value with the parent's data in
 * BranchData using the chosen CaseOperator and stores the verdict in _isExecuted. Next reads that
 * flag to choose between entering this branch and passing BranchData to the next Case or
 * DefaultCase sibling, so Execute must run before Next on each visit.
 */
using System;
using System.Collections;
using VALVINOR.Core;
using System.Collections.Generic;
using System.Linq;
using VALVINOR.Core.Attributes;
using VALVINOR.Engine.ControlActions;
using VALVINOR.BaseActivities.Enums;
using VALVINOR.Core.ScriptEnvironment;
using VALVINOR.Enums;

namespace VALVINOR.Core.Base
{
    [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Case_ScreenName), typeof(Properties.LocalizedStrings))]
    [LocalizableRepresentation(nameof(Core.LocalizableHelper.Activities_Case_Representation),
        typeof(Properties.LocalizedStrings))]
    [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Case_Description), typeof(Properties.LocalizedStrings))]
    [LocalizablePath(nameof(Core.LocalizableHelper.Activities_Case_Path), typeof(Properties.LocalizedStrings))]
    [Image(typeof(Case), "VALVINOR.BaseActivities.Icons.case.svg")]
    [CanHasChilds(true)]
    [AllowedPrecedingSiblings(typeof(Case))]
    [AllowedSubsequentSiblings(typeof(Case), typeof(DefaultCase))]
    [OnlyForParents(typeof(Switch))]
    public sealed class Case : Activity
    {
        /// <summary>
        /// Выполнилась ли ветка
        /// </summary>
        private bool _isExecuted;

        /// <summary>
        /// Значение для выполнения ветки case
        /// </summary>
        [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Case_Value_ScreenName))]
        [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Case_Value_Description))]
        [IsRequired(true)]
        public object Value { get; set; }

        /// <summary>
        /// Оператор правой части значения для выполнения ветки case
        /// </summary>
        [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Case_Operator_ScreenName))]
        [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Case_Operator_Description))]
        [IsRequired(true)]
        public CaseOperator Operator { get; set; }

        /// <summary>
        /// Выполнение активности:
        /// - сравнивает выбранное значение с значением данных родителя
        /// </summary>
        /// <param name="optionID">Параметры выполнения</param>
        public override void Execute(int? optionID)
        {
            // The flag is reset first so a result from an earlier run cannot carry over. It stays
            // false for Contains-style operators whose operand is neither an IList nor a string.
            _isExecuted = false;
            switch (Operator)
            {
                case CaseOperator.Equal:
                    // Equals is called on Value, so a null Value throws NullReferenceException. It
                    // uses the runtime type's own Equals, so a boxed int 5 does not equal a boxed
                    // long 5.
                    _isExecuted = Value.Equals(BranchData);
                    break;
                case CaseOperator.NotEqual:
                    _isExecuted = !Value.Equals(BranchData);
                    break;
                case CaseOperator.Less:
                    // Ordering puts BranchData on the left. With BranchData 3 and Value 5,
                    // CompareTo is negative, so Less is true. Branch data that is not IComparable
                    // gives false, but CompareTo may throw when Value has a different type.
                    _isExecuted = BranchData is IComparable comparableBranchData
                        && comparableBranchData.CompareTo(Value) < 0;
                    break;
                case CaseOperator.LessOrEqual:
                    _isExecuted = BranchData is IComparable comparableBranchDataLessOrEqual
                        && comparableBranchDataLessOrEqual.CompareTo(Value) <= 0;
                    break;
                case CaseOperator.Greater:
                    _isExecuted = BranchData is IComparable comparableBranchDataGreater
                        && comparableBranchDataGreater.CompareTo(Value) > 0;
                    break;
                case CaseOperator.GreaterOrEqual:
                    _isExecuted = BranchData is IComparable comparableBranchDataLGreaterOrEqual
                        && comparableBranchDataLGreaterOrEqual.CompareTo(Value) >= 0;
                    break;
                case CaseOperator.Contains:
                {
                    var branchData = BranchData;
                    // List membership uses IList.Contains. A string needs a string Value and does
                    // an ordinal substring search, so "abc" with Value "b" matches.
                    if (branchData is IList branchDataAsIList)
                    {
                        _isExecuted = branchDataAsIList.Contains(Value);
                    }
                    else if (branchData is string branchDataAsString)
                    {
                        _isExecuted = Value is string valueAsString && branchDataAsString.Contains(valueAsString);
                    }
                    break;
                }
                case CaseOperator.NotContains:
                {
                    var branchData = BranchData;
                    // The negation applies only inside each recognized shape. If BranchData is
                    // neither a list nor a string, or Value is not a string, the result stays
                    // false rather than becoming true.
                    if (branchData is IList branchDataAsIList)
                    {
                        _isExecuted = !branchDataAsIList.Contains(Value);
                    }
                    else if (branchData is string branchDataAsString)
                    {
                        _isExecuted = Value is string valueAsString && !branchDataAsString.Contains(valueAsString);
                    }
                    break;
                }
                case CaseOperator.ContainsIn:
                {
                    var value = Value;
                    // The roles are reversed here: Value is the container and BranchData is the
                    // item. For example, Value ["a","b"] with BranchData "a" matches.
                    if (value is IList valueAsIList)
                    {
                        _isExecuted = valueAsIList.Contains(BranchData);
                    }
                    else if (value is string valueAsString)
                    {
                        _isExecuted = BranchData is string branchDataAsString && valueAsString.Contains(branchDataAsString);
                    }
                    break;
                }
                case CaseOperator.NotContainsIn:
                {
                    var value = Value;
                    if (value is IList valueAsIList)
                    {
                        // As with NotContains, a non-string BranchData checked against a string
                        // Value gives false, not true.
                        _isExecuted = !valueAsIList.Contains(BranchData);
                    }
                    else if (value is string valueAsString)
                    {
                        _isExecuted = BranchData is string branchDataAsString && !valueAsString.Contains(branchDataAsString);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// A passing test yields the default action, so the children run. A failing one returns
        /// NextBranch&lt;Case, DefaultCase&gt; with the same BranchData, so the next sibling tests
        /// the same input.
        /// </summary>
        public override ControlAction Next() => _isExecuted ? ControlAction.Default : ControlAction.NextBranch<Case, DefaultCase>(BranchData);
    }
}
