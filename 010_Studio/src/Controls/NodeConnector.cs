/*
 * Draws a connector on one side of a flowchart node. The control rotates its template's root grid
 * to face that side and starts creating a connection when the user drags away from its center.
 * Pseudo-classes taken from the parent node's step activity type and from the view model's
 * concrete type let styles tell loop, condition, switch, case and go-to connectors apart. Press,
 * release and leave keep IsMouseDown equal on the control and its view model. Rotation needs both
 * the template grid and a view model, so it is applied from template lookup, from a property sync
 * and from each Side change, whichever comes last.
 */
using System.ComponentModel;
using System.Numerics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Xaml.Interactivity;
using AvaloniaEdit.Utils;
using VALVINOR.BaseActivities;
using VALVINOR.Core.Base;
using VALVINOR.Logic;
using ReactiveUI;
using Studio.Behaviors;
using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;

namespace Studio.Controls
{
    [TemplatePart(RootGridPartName, typeof(Grid))]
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
    [PseudoClasses(PcInternalHeaderConnector)]
    public sealed class NodeConnector : Connector<NodeConnectorViewModel>
    {
        public static readonly StyledProperty<double> StrokeThicknessProperty =
            AvaloniaProperty.Register<NodeConnector, double>(nameof(StrokeThickness));

        /// <summary>
        /// Mirrors the view model's IsMouseDown as a styled property of the control itself.
        /// </summary>
        public static readonly StyledProperty<bool> IsMouseDownProperty =
            AvaloniaProperty.Register<NodeConnector, bool>(nameof(IsMouseDown));


        /// <summary>
        /// The distance is measured from the control's center in its own coordinate units.
        /// </summary>
        private const float MinDragDistanceForConnectionCreation = 20;

        private const string RootGridPartName = "PART_RootGrid";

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
        private const string PcInternalHeaderConnector = ":internal-header-connector";

        private Grid _rootGrid;

        private readonly RepositionBehavior _repositionBehavior;


        public NodeConnector()
        {
            // As in the other connectors, dragging is disabled on both axes, so only the base
            // Connector's MoveTo positions this control.
            _repositionBehavior = new RepositionBehavior
            {
                MinXOffset = double.NegativeInfinity,
                MinYOffset = double.NegativeInfinity,
                AllowDragOnXAxis = false,
                AllowDragOnYAxis = false,
                ElementForDragging = this,
                IsAttached = false
            };

            Interaction.GetBehaviors(this).Add(_repositionBehavior);
        }


        public double StrokeThickness
        {
            get => GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public bool IsMouseDown
        {
            get => GetValue(IsMouseDownProperty);
            set => SetValue(IsMouseDownProperty, value);
        }

        public override RepositionBehavior RepositionBehavior => _repositionBehavior;


        private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
        {
            base.FindTemplateParts(e);

            // If the template lacks the part, the field is null and UpdateRotation returns without
            // changing anything.
            _rootGrid = e.NameScope.Find<Grid>(RootGridPartName);

            UpdateRotation();
        }

        private protected override void OnActivate(CompositeDisposable d)
        {
            base.OnActivate(d);

            PointerMoved += HandleMouseMove;
            PointerPressed += HandleMouseLeftButtonDown;
            PointerReleased += HandleMouseLeftButtonUp;
            PointerExited += HandleMouseLeave;
        }

        private protected override void OnDeactivate()
        {
            base.OnDeactivate();

            PointerMoved -= HandleMouseMove;
            PointerPressed -= HandleMouseLeftButtonDown;
            PointerReleased -= HandleMouseLeftButtonUp;
            PointerExited -= HandleMouseLeave;
        }

        private protected override void ViewModelPropertyChanged(NodeConnectorViewModel viewModel, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(viewModel, e);

            // Only Side changes are handled here; every other property change goes only to the
            // base class.
            switch (e.PropertyName)
            {
                case nameof(NodeConnectorViewModel.Side):
                    UpdateRotation();
                    break;
            }
        }

        private protected override void SyncPropertiesWithViewModel(NodeConnectorViewModel viewModel)
        {
            base.SyncPropertiesWithViewModel(viewModel);

            UpdateRotation();
            UpdateStylePseudoClasses();
        }

        private void HandleMouseMove(object sender, PointerEventArgs e)
        {
            var pointerPoint = e.GetCurrentPoint(this);

            // The pointer is captured on press, so moves outside the bounds still arrive. With
            // bounds of 20 by 20 the center is (10, 10), and a pointer at (35, 10) is 25 away,
            // which passes the threshold of 20.
            if (pointerPoint.Properties.IsLeftButtonPressed
                && Vector2.Distance(new Vector2((float)Bounds.Width / 2, (float)Bounds.Height / 2),
                    new Vector2((float)pointerPoint.Position.X, (float)pointerPoint.Position.Y)) > MinDragDistanceForConnectionCreation)
            {
                // The capture is released before BeginConnectionCreationCommand is executed, so
                // later pointer events are no longer routed only to this connector.
                this.ReleasePointerCapture(e.Pointer);
                ViewModel?.BeginConnectionCreationCommand.Execute(Unit.Default);
            }
        }

        private void HandleMouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            ViewModel.IsMouseDown = true;
            IsMouseDown = true;

            // The capture lets HandleMouseMove measure drag distance even after the pointer leaves
            // the connector's bounds.
            this.CapturePointer(e.Pointer);
        }

        private void HandleMouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            ViewModel.IsMouseDown = false;
            IsMouseDown = false;

            this.ReleasePointerCapture(e.Pointer);
        }

        /// <summary>
        /// Leaving the control clears the pressed state on both sides but does not release the
        /// pointer capture.
        /// </summary>
        private void HandleMouseLeave(object sender, PointerEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            ViewModel.IsMouseDown = false;
            IsMouseDown = false;
        }

        private void UpdateRotation()
        {
            if (_rootGrid is null || ViewModel is null)
            {
                return;
            }

            // Rotating about the center keeps the grid in place inside its bounds.
            _rootGrid.RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative);

            // Top is the 0-degree orientation, with Right at 90, Bottom at 180 and Left at -90.
            // Any other Side value keeps the previous transform.
            switch (ViewModel.Side)
            {
                case NodeSide.Right: _rootGrid.RenderTransform = new RotateTransform(90); return;
                case NodeSide.Bottom: _rootGrid.RenderTransform = new RotateTransform(180); return;
                case NodeSide.Left: _rootGrid.RenderTransform = new RotateTransform(-90); return;
                case NodeSide.Top: _rootGrid.RenderTransform = new RotateTransform(0); return;
            }
        }
        
        private void UpdateStylePseudoClasses()
        {
            // With no view model the step is null, so every activity pseudo-class below ends up
            // false.
            var step = ViewModel?.ParentNode.Step;
            var executableStep = step as ExecutableStep;

            PseudoClasses.Set(PcActivityTypeLoop, step is not null && step.IsLoop);
            // When the step is not an ExecutableStep, each comparison is null against a Type,
            // which is false.
            PseudoClasses.Set(PcActivityTypeCondition, executableStep?.ActivityType == typeof(If));
            PseudoClasses.Set(PcActivityTypeIfTrue, executableStep?.ActivityType == typeof(IfTrue));
            PseudoClasses.Set(PcActivityTypeElseIf, executableStep?.ActivityType == typeof(ElseIf));
            PseudoClasses.Set(PcActivityTypeIfFalse, executableStep?.ActivityType == typeof(IfFalse));
            PseudoClasses.Set(PcActivityTypeSwitch, executableStep?.ActivityType == typeof(Switch));
            PseudoClasses.Set(PcActivityTypeCase, executableStep?.ActivityType == typeof(Case));
            PseudoClasses.Set(PcActivityTypeDefaultCase, executableStep?.ActivityType == typeof(DefaultCase));
            // Conditional go-to connectors split by view model type: the true connector gets one
            // class, and every other connector on such a step gets the false class.
            PseudoClasses.Set(PcGoToConditionTrue, executableStep?.ActivityType == typeof(ConditionalGoTo) && ViewModel is GoToConditionTrueConnectorViewModel);
            PseudoClasses.Set(PcGoToConditionFalse, executableStep?.ActivityType == typeof(ConditionalGoTo) && ViewModel is not GoToConditionTrueConnectorViewModel);
            PseudoClasses.Set(PcInternalHeaderConnector, ViewModel is InternalContainerHeaderConnectorViewModel);
        }
    }
}
