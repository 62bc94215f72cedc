/*
 * Draws one flowchart connection as a templated arrow shape and tags it with pseudo-classes so
 * that styles can colour it by the step it leaves. When the template is applied, the base class
 * calls FindTemplateParts to locate the arrow part. It then calls SyncPropertiesWithViewModel,
 * which rebuilds the points and sets the style classes. While the control is realized, the view
 * model's PathRecalculated event feeds each new path straight into Rebuild. The handler is
 * attached on realization and detached on virtualization, so a recycled control only listens to
 * the view model it currently shows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using VALVINOR.BaseActivities;
using VALVINOR.Core.Base;
using VALVINOR.Logic;
using Studio.ViewModels.Flowcharts;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using ValueType = UI.Flowchart.Models.ValueType;

namespace Studio.Controls
{
    [TemplatePart(Name = ArrowPartName, Type = typeof(Shapes.Arrow))]
    [PseudoClasses(PcActivityTypeLoop)]
    [PseudoClasses(PcActivityTypeCondition)]
    [PseudoClasses(PcActivityTypeIfTrue)]
    [PseudoClasses(PcActivityTypeElseIf)]
    [PseudoClasses(PcActivityTypeIfFalse)]
    [PseudoClasses(PcActivityTypeSwitch)]
    [PseudoClasses(PcActivityTypeCase)]
    [PseudoClasses(PcActivityTypeDefaultCase)]
    [PseudoClasses(PcGoToConditionTrue)]
    [PseudoClasses(PcGoToConditionFalse)]
    [PseudoClasses(PcInternalHeaderArrow)]
    public sealed class FlowchartArrow : FlowchartItem<ArrowViewModel>
    {
        #region Constants
        private const string ArrowPartName = "PART_Arrow";

        private const string PcActivityTypeLoop = ":activity-type-loop";
        private const string PcActivityTypeCondition = ":activity-type-condition";
        private const string PcActivityTypeIfTrue = ":activity-type-if-true";
        private const string PcActivityTypeElseIf = ":activity-type-else-if";
        private const string PcActivityTypeIfFalse = ":activity-type-if-false";
        private const string PcActivityTypeSwitch = ":activity-type-switch";
        private const string PcActivityTypeCase = ":activity-type-case";
        private const string PcActivityTypeDefaultCase = ":activity-type-default-case";
        private const string PcGoToConditionTrue = ":go-to-condition-true";
        private const string PcGoToConditionFalse = ":go-to-condition-false";
        private const string PcInternalHeaderArrow = ":internal-header-arrow";
        #endregion


        #region Members
        /// <summary>
        /// Stays null until the template is applied, and also when the template has no part named
        /// PART_Arrow; Rebuild checks for this.
        /// </summary>
        private Shapes.Arrow? _arrow;
        #endregion



        public FlowchartArrow()
        {
        }



        #region Interface Implementations
        private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
        {
            base.FindTemplateParts(e);
            _arrow = e.NameScope.Find<Shapes.Arrow>(ArrowPartName);
        }

        private protected override void OnRealized(ArrowViewModel viewModel)
        {
            base.OnRealized(viewModel);

            // Subscribed after the base call, which has already drawn the current path if the
            // template exists, so only later recalculations arrive here.
            viewModel.PathRecalculated += HandlePathRecalculated;
        }

        private protected override void OnVirtualized(ArrowViewModel viewModel)
        {
            base.OnVirtualized(viewModel);

            viewModel.PathRecalculated -= HandlePathRecalculated;
        }

        private protected override void SyncPropertiesWithViewModel(ArrowViewModel viewModel)
        {
            base.SyncPropertiesWithViewModel(viewModel);

            // Covers the case where the template arrives after realization; changes after that
            // point come through HandlePathRecalculated.
            Rebuild(viewModel.Path);
            UpdateStylePseudoClasses(viewModel);
        }
        #endregion


        #region Methods
        private void HandlePathRecalculated(object? sender, IEnumerable<Vector2> e)
        {
            Rebuild(e);
        }

        private void Rebuild(IEnumerable<Vector2> arrowPath)
        {
            // Without a template there is nothing to draw into; OnApplyTemplate syncs the path
            // later when a view model is bound.
            if (_arrow == null)
                return;

            // Distinct drops every repeated point, not only neighbouring ones, and keeps
            // first-seen order: (0,0),(0,0),(10,0) becomes (0,0),(10,0). ToList also enumerates
            // the path only once.
            var arrowPoints = arrowPath.Distinct().ToList();

            // Points are replaced wholesale rather than diffed, and Update is called once after
            // the whole list is in place.
            _arrow.Points.Clear();
            foreach (var arrowPoint in arrowPoints)
            {
                _arrow.Points.Add(arrowPoint);
            }
            _arrow.Update();
        }

        private void UpdateStylePseudoClasses(ArrowViewModel viewModel)
        {
            // Styling follows the step of the node the arrow leaves, never its target. A step that
            // is not an ExecutableStep leaves executableStep null, so every activity-type class
            // below is switched off.
            var step = viewModel.SourceNodeConnector.ParentNode.Step;
            var executableStep = step as ExecutableStep;

            // Each Set both adds and removes its class, so classes left by a previously bound view
            // model are cleared when the control is recycled.
            PseudoClasses.Set(PcActivityTypeLoop, step is { IsLoop: true });
            PseudoClasses.Set(PcActivityTypeCondition, executableStep?.ActivityType == typeof(If));
            PseudoClasses.Set(PcActivityTypeIfTrue, executableStep?.ActivityType == typeof(IfTrue));
            PseudoClasses.Set(PcActivityTypeElseIf, executableStep?.ActivityType == typeof(ElseIf));
            PseudoClasses.Set(PcActivityTypeIfFalse, executableStep?.ActivityType == typeof(IfFalse));
            PseudoClasses.Set(PcActivityTypeSwitch, executableStep?.ActivityType == typeof(Switch));
            PseudoClasses.Set(PcActivityTypeCase, executableStep?.ActivityType == typeof(Case));
            PseudoClasses.Set(PcActivityTypeDefaultCase, executableStep?.ActivityType == typeof(DefaultCase));
            // For a ConditionalGoTo step, only the true connector gets the true class; any other
            // connector from the same step gets the false class below.
            PseudoClasses.Set(PcGoToConditionTrue,
                executableStep?.ActivityType == typeof(ConditionalGoTo) &&
                viewModel.SourceNodeConnector is GoToConditionTrueConnectorViewModel);
            PseudoClasses.Set(PcGoToConditionFalse,
                executableStep?.ActivityType == typeof(ConditionalGoTo) &&
                viewModel.SourceNodeConnector is not GoToConditionTrueConnectorViewModel);
            // Does not depend on the step type, so it can combine with any of the classes above.
            PseudoClasses.Set(PcInternalHeaderArrow,
                viewModel.SourceNodeConnector is InternalContainerHeaderConnectorViewModel);
        }
        #endregion
    }
}
