/*
 * Draws a draggable arrow connector that forwards left-button drags to its view model. The
 * reposition behavior has dragging disabled on both axes, so the base connector places the control
 * from the view model's center point. Pointer handlers are attached in OnActivate and removed in
 * OnDeactivate. A press sets IsDragging and captures the pointer. Each move with the left button
 * held sends the pointer's canvas position to MoveOnDragCommand, and a release clears IsDragging
 * and frees the capture.
 */
using System;
using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Xaml.Interactivity;
using AvaloniaEdit.Utils;
using ReactiveUI;
using Studio.Behaviors;
using UI.Flowchart.ViewModels.Connectors;

namespace Studio.Controls
{
    // Closer than AvaloniaEdit.Utils, whose Subscribe would otherwise clash with System.Reactive's.
    using System;

    [PseudoClasses(PcArrowSelected)]
    public sealed class ArrowConnector : Connector<ArrowConnectorViewModel>
    {
        private const string PcArrowSelected = ":arrow-selected";

        /// <summary>
        /// Returned through the RepositionBehavior override, so the base Connector can move this
        /// control with MoveTo.
        /// </summary>
        private readonly RepositionBehavior _repositionBehavior;

        public ArrowConnector()
        {
            // Both drag axes are off, so the behavior never moves the control from pointer input.
            // Its position comes only from MoveTo calls.
            _repositionBehavior = new RepositionBehavior
            {
                MinXOffset = double.NegativeInfinity,
                MinYOffset = double.NegativeInfinity,
                AllowDragOnXAxis = false,
                AllowDragOnYAxis = false,
                ElementForDragging = this,
                DetachOffset = 15,
                ChangeCursor = false
            };

            Interaction.GetBehaviors(this).Add(_repositionBehavior);
        }

        public override RepositionBehavior RepositionBehavior => _repositionBehavior;

        private protected override void OnActivate(CompositeDisposable d)
        {
            base.OnActivate(d);

            // Because handledEventsToo is true, a press that a child element has already marked
            // handled still sets IsDragging.
            AddHandler(PointerPressedEvent,
                       HandlePreviewMouseDown,
                       RoutingStrategies.Direct | RoutingStrategies.Bubble,
                       handledEventsToo: true);

            PointerReleased += HandleMouseUp;
            PointerMoved += HandleMouseMove;

            SetPseudoClassesBindings(d);
        }

        private protected override void OnDeactivate()
        {
            base.OnDeactivate();

            // Pairs with the AddHandler call in OnActivate, so a later reactivation does not
            // register the press handler twice.
            RemoveHandler(PointerPressedEvent,
                          HandlePreviewMouseDown);

            PointerReleased -= HandleMouseUp;
            PointerMoved -= HandleMouseMove;
        }

        private void SetPseudoClassesBindings(CompositeDisposable d)
        {
            // The subscription joins the activation's disposable set, which is why OnDeactivate
            // does not remove it by hand.
            this.WhenAnyValue(x => x.ViewModel.Arrow.IsSelected)
                .Subscribe(x => PseudoClasses.Set(PcArrowSelected, x))
                .DisposeWith(d);
        }

        private void HandlePreviewMouseDown(object sender, PointerPressedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                ViewModel.IsDragging = true;
            }

            // The pointer is captured for any button, so release and move events keep reaching
            // this control after the pointer leaves it.
            this.CapturePointer(e.Pointer);
        }

        private void HandleMouseUp(object sender, PointerReleasedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            // The drag ends only when the left button is no longer reported as pressed. Releasing
            // another button while the left one is held keeps IsDragging true.
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                ViewModel.IsDragging = false;
            }

            this.ReleasePointerCapture(e.Pointer);
        }

        private async void HandleMouseMove(object sender, PointerEventArgs e)
        {
            var properties = e.GetCurrentPoint(this).Properties;

            if (properties.IsLeftButtonPressed
                && _flowchart is not null
                && ViewModel is not null)
            {
                // The position is measured relative to the flowchart canvas, not this control, and
                // is narrowed from double to float for the Vector2.
                var positionOnCanvas = e.GetPosition(_flowchart.Canvas);
                await ViewModel.MoveOnDragCommand.Execute(new Vector2((float)positionOnCanvas.X, (float)positionOnCanvas.Y));
            }
        }
    }
}
