/*
 * A flowchart node control that keeps a RepositionBehavior and its view model's position and state
 * in step. In the constructor the node attaches a RepositionBehavior to itself. OnActivate
 * subscribes to that behavior, to window-wide key events, to the owning flowchart and to the debug
 * button, and OnDeactivate undoes the event subscriptions. Drag offsets flow out to the view model
 * through SetPosition, and view-model bounds and flags flow back in as offsets and pseudo-classes.
 * A drag that starts with Ctrl held can be dropped into a container via the view model's
 * DropCommand.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;
using VALVINOR.Logic;
using ReactiveUI;
using Studio.Behaviors;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.StepNodes;

namespace Studio.Controls;

/// <summary>
/// The pseudo-classes mirror view-model flags and the flowchart's executing step, so templates can
/// restyle the node without code.
/// </summary>
[PseudoClasses(PcStepExecuting)]
[PseudoClasses(PcIsDraggingOverContainer)]
[PseudoClasses(PcIsAnyConnectorAttachingToStep)]
[PseudoClasses(PcIsEffectivelyEnabled)]
[PseudoClasses(PcHasErrors)]
[PseudoClasses(PcHasWarnings)]
[TemplatePart(Name = DescriptionPresenterPartName, Type = typeof(ContentControl))]
[TemplatePart(Name = DebugButtonPartName, Type = typeof(Button))]
public abstract class Node<T> : FlowchartItem<T> where T : NodeViewModel
{
    /// <summary>
    /// Set while a resize is in progress; it also lets position changes reach the view model during
    /// a resize, not just during a drag.
    /// </summary>
    public static readonly StyledProperty<bool> IsResizingProperty = AvaloniaProperty.Register<Node<T>, bool>(nameof(IsResizing));

    private const string PcStepExecuting = ":step-executing";
    private const string PcIsDraggingOverContainer = ":is-dragging-over-container";
    private const string PcIsAnyConnectorAttachingToStep = ":is-any-connector-attaching-to-step";
    private const string PcIsEffectivelyEnabled = ":is-effectively-enabled";
    private const string PcHasErrors = ":has-errors";
    private const string PcHasWarnings = ":has-warnings";

    private const string DescriptionPresenterPartName = "PART_DescriptionPresenter";
    private const string DebugButtonPartName = "PART_DebugButton";

    /// <summary>
    /// Found in the template, so it stays null until the template is applied; subclasses read it to
    /// set the header template.
    /// </summary>
    private protected ContentControl? _descriptionPresenter;
    private Button? _debugButton;

    private readonly RepositionBehavior _repositionBehavior;

    /// <summary>
    /// Tracks Ctrl state from the window-level key handlers and is read when a drag starts.
    /// </summary>
    private bool _isCtrlKeyDown;

    private protected Node()
    {
        PointerReleased += HandlePreviewMouseUp;

        // Negative-infinity minimums leave the node unbounded until SyncPropertiesWithViewModel or
        // UpdateBounds copy the view model's MinX and MinY. ChangeCursor is off, so dragging
        // leaves the pointer cursor unchanged.
        _repositionBehavior = new RepositionBehavior
                              {
                                  MinXOffset       = double.NegativeInfinity,
                                  MinYOffset       = double.NegativeInfinity,
                                  AllowDragOnXAxis = true,
                                  AllowDragOnYAxis = true,
                                  ElementForDragging = this,
                                  ChangeCursor       = false
                              };

        // The behavior is attached once for the control's lifetime, while its event handlers are
        // attached and removed on each activation.
        Interaction.GetBehaviors(this).Add(_repositionBehavior);
    }

    public override RepositionBehavior RepositionBehavior => _repositionBehavior;

    public bool IsResizing
    {
        get => GetValue(IsResizingProperty);
        set => SetValue(IsResizingProperty, value);
    }

    /// <summary>
    /// Missing parts are left null, and every later use checks for null first.
    /// </summary>
    private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
    {
        base.FindTemplateParts(e);

        _descriptionPresenter = e.NameScope.Find<ContentControl>(DescriptionPresenterPartName);
        _debugButton          = e.NameScope.Find<Button>(DebugButtonPartName);
    }

    private protected override void OnActivate(CompositeDisposable d)
    {
        base.OnActivate(d);

        _repositionBehavior.PositionChanged += HandleRepositionBehaviorPositionChanged;
        _repositionBehavior.DragStateChanged += HandleRepositionBehaviorDragStateChanged;

        // Class handlers on TopLevel catch key presses anywhere in the window, including
        // already-handled ones (the final true). The returned disposables go into d, so they are
        // removed on deactivation instead of in OnDeactivate.
        d.Add(KeyDownEvent.AddClassHandler<TopLevel>(HandleKeyDown, RoutingStrategies.Direct | RoutingStrategies.Bubble, true));
        d.Add(KeyUpEvent.AddClassHandler<TopLevel>(HandleKeyUp, RoutingStrategies.Direct | RoutingStrategies.Bubble, true));

        if (_flowchart is not null)
        {
            _flowchart.PropertyChanged += HandleFlowchartPropertyChanged;
        }

        if (_debugButton is not null)
        {
            _debugButton.Click += HandleDebugButtonClick;
        }
    }

    private protected override void OnDeactivate()
    {
        base.OnDeactivate();

        _repositionBehavior.PositionChanged -= HandleRepositionBehaviorPositionChanged;
        _repositionBehavior.DragStateChanged -= HandleRepositionBehaviorDragStateChanged;

        if (_flowchart is not null)
        {
            _flowchart.PropertyChanged -= HandleFlowchartPropertyChanged;
        }

        if (_debugButton is not null)
        {
            _debugButton.Click -= HandleDebugButtonClick;
        }
    }

    /// <summary>
    /// Each flag the view model reports is pushed to the matching pseudo-class or drag setting.
    /// Only the property named in e is updated, so SyncPropertiesWithViewModel covers the initial
    /// state.
    /// </summary>
    private protected override void ViewModelPropertyChanged(T viewModel, PropertyChangedEventArgs e)
    {
        base.ViewModelPropertyChanged(viewModel, e);

        if (e.PropertyName == nameof(NodeViewModel.AllowDrag))
        {
            RepositionBehavior.AllowDragOnXAxis = viewModel.AllowDrag;
            RepositionBehavior.AllowDragOnYAxis = viewModel.AllowDrag;
        }

        if (e.PropertyName == nameof(NodeViewModel.IsEffectivelyEnabled))
        {
            PseudoClasses.Set(PcIsEffectivelyEnabled, viewModel.IsEffectivelyEnabled);
        }

        if (e.PropertyName == nameof(NodeViewModel.HasErrors))
        {
            PseudoClasses.Set(PcHasErrors, viewModel.HasErrors);
        }

        if (e.PropertyName == nameof(NodeViewModel.HasWarnings))
        {
            PseudoClasses.Set(PcHasWarnings, viewModel.HasWarnings);
        }

        if (e.PropertyName == nameof(NodeViewModel.IsDraggingOverContainer))
        {
            PseudoClasses.Set(PcIsDraggingOverContainer, viewModel.IsDraggingOverContainer);
        }

        if (e.PropertyName == nameof(NodeViewModel.IsAnyConnectorAttachingToStep))
        {
            PseudoClasses.Set(PcIsAnyConnectorAttachingToStep, viewModel.IsAnyConnectorAttachingToStep);
        }
    }

    /// <summary>
    /// Only position changes are handled here, and SingleNode handles the size part. Minimums are
    /// copied before offsets so the new offset is checked against current limits.
    /// </summary>
    private protected override void UpdateBounds(T viewModel, BoundsChangedEventArgs e)
    {
        if (!e.IsPositionChanged)
        {
            return;
        }

        RepositionBehavior.MinXOffset = viewModel.MinX;
        RepositionBehavior.MinYOffset = viewModel.MinY;
        RepositionBehavior.XOffset    = viewModel.X;
        RepositionBehavior.YOffset    = viewModel.Y;
    }

    /// <summary>
    /// Copies the full view-model state in one pass, since ViewModelPropertyChanged only reacts to
    /// later individual changes.
    /// </summary>
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeNotEvident")]
    private protected override void SyncPropertiesWithViewModel(T viewModel)
    {
        base.SyncPropertiesWithViewModel(viewModel);

        RepositionBehavior.MinXOffset = viewModel.MinX;
        RepositionBehavior.MinYOffset = viewModel.MinY;
        RepositionBehavior.XOffset    = viewModel.X;
        RepositionBehavior.YOffset    = viewModel.Y;
        RepositionBehavior.AllowDragOnXAxis = viewModel.AllowDrag;
        RepositionBehavior.AllowDragOnYAxis = viewModel.AllowDrag;

        PseudoClasses.Set(PcIsEffectivelyEnabled, viewModel.IsEffectivelyEnabled);
        PseudoClasses.Set(PcHasErrors, viewModel.HasErrors);
        PseudoClasses.Set(PcHasWarnings, viewModel.HasWarnings);
        PseudoClasses.Set(PcIsDraggingOverContainer, viewModel.IsDraggingOverContainer);
        PseudoClasses.Set(PcIsAnyConnectorAttachingToStep, viewModel.IsAnyConnectorAttachingToStep);

        if (_descriptionPresenter is not null)
        {
            // The description presenter shows the step object itself as its content, and the
            // template set by the subclass decides how it looks.
            _descriptionPresenter.Content = viewModel.Step;
        }
    }

    /// <summary>
    /// Subclasses can override this to change what a double left click does; by default it toggles
    /// a breakpoint.
    /// </summary>
    private protected virtual void DoubleLeftMouseDown()
    {
        ToggleBreakpoint();
    }

    /// <summary>
    /// Not subscribed here; SingleNode registers it for PointerPressedEvent.
    /// </summary>
    private protected void HandlePreviewMouseDown(object? sender, PointerPressedEventArgs e)
    {
        bool isLeftMouseDown = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
        bool isDoubleClick   = e.ClickCount == 2;
        bool isButtonSource  = e.Source is Button;

        // Clicks whose source is a Button are skipped, so double-clicking a button in the
        // template, such as the debug button, does not toggle a breakpoint.
        if (isLeftMouseDown && isDoubleClick && !isButtonSource)
        {
            DoubleLeftMouseDown();
        }
    }

    private void HandleRepositionBehaviorPositionChanged(object? sender, EventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        // Offset changes outside a drag or resize are ignored, so offsets set from the view model
        // in UpdateBounds are not written back into it.
        if (_repositionBehavior.IsDragging || IsResizing)
        {
            ViewModel.SetPosition((float)_repositionBehavior.XOffset, (float)_repositionBehavior.YOffset);
        }
    }

    /// <summary>
    /// Container-drop mode is decided only when a drag begins: with Ctrl held and
    /// AllowDragOverContainer true it is on, and releasing Ctrl mid-drag does not turn it off. When
    /// the drag ends, only IsDragging is cleared.
    /// </summary>
    private void HandleRepositionBehaviorDragStateChanged(object? sender, EventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        bool isDragging = _repositionBehavior.IsDragging;

        if (isDragging)
        {
            ViewModel.IsDraggingOverContainer = ViewModel.AllowDragOverContainer && _isCtrlKeyDown;
        }

        ViewModel.IsDragging = isDragging;
    }

    /// <summary>
    /// Runs on every pointer release, and DropOnFlowchart returns early unless a container drag is
    /// active.
    /// </summary>
    private void HandlePreviewMouseUp(object? sender, PointerReleasedEventArgs e)
    {
        DropOnFlowchart(e);
    }

    private void HandleFlowchartPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // The executing-step pseudo-class is only recalculated when the flowchart's
        // CurrentExecutingStepId changes, and the node is marked when that id equals its step's
        // Id.
        if (e.Property.Name == nameof(Flowchart.CurrentExecutingStepId))
        {
            if (ViewModel?.Step is not null && _flowchart is not null)
            {
                PseudoClasses.Set(PcStepExecuting, _flowchart.CurrentExecutingStepId == ViewModel.Step.Id);
            }
        }
    }

    private void HandleDebugButtonClick(object? sender, RoutedEventArgs e)
    {
        // Asks the flowchart to start execution from this node's step; a missing flowchart or
        // command is skipped through the null-conditional calls.
        if (ViewModel?.Step is not null)
        {
            _flowchart?.StartByStepCommand?.Execute(ViewModel.Step);
        }
    }

    private void HandleKeyDown(object? sender, KeyEventArgs e)
    {
        // The flag reflects only the last key pressed: pressing Ctrl then Shift sets it true, then
        // back to false.
        _isCtrlKeyDown = e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl;
    }

    private void HandleKeyUp(object? sender, KeyEventArgs e)
    {
        // Releasing any key clears the flag, not only Ctrl.
        _isCtrlKeyDown = false;
    }

    private void DropOnFlowchart(PointerReleasedEventArgs e)
    {
        if (ViewModel is null || !ViewModel.IsDraggingOverContainer)
        {
            return;
        }

        // IsDragging is cleared before the command runs, so the view model is no longer in a
        // dragging state when it handles the drop.
        ViewModel.IsDragging = false;
        Point position = e.GetPosition(this);
        // The drop point is the node's model position plus the pointer offset inside the node. For
        // example, X=100, Y=50 and a pointer at (20,10) give (120,60). It is wrapped in a
        // single-value observable so ReactiveUI's InvokeCommand can pass it to DropCommand.
        IObservable<System.Numerics.Vector2> dropPosition = Observable.Return(new System.Numerics.Vector2(ViewModel.X + (float)position.X,
                                                                                                         ViewModel.Y + (float)position.Y));
        dropPosition.InvokeCommand(ViewModel, x => x.DropCommand);

        ViewModel.IsDraggingOverContainer = false;
    }

    private void ToggleBreakpoint()
    {
        // A breakpoint is only toggled for a selected node that has a step. The command is run
        // with a null parameter, so the flowchart works out the target itself.
        if (ViewModel?.Step is null || !ViewModel.IsSelected)
        {
            return;
        }

        _flowchart?.ToggleBreakpointCommand?.Execute(null);
    }
}
