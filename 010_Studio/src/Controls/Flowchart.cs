using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaEdit.Utils;
using VALVINOR.Logic;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using UI;
using UI.DragDrop;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace Studio.Controls
{
    // Closer than AvaloniaEdit.Utils, whose Subscribe would otherwise clash with System.Reactive's.
    using System;

    /// <summary>
    /// Represents a control that displays and manages a flowchart of steps and their connections.
    /// Supports drag-and-drop, selection, zooming, scrolling, and arrow drawing between steps.
    /// </summary>
    [TemplatePart(Name = ItemsControlPartName, Type = typeof(VirtualContainer))]
    [TemplatePart(Name = TransparentDragOverlayBorderPartName, Type = typeof(Border))]
    [TemplatePart(Name = ScrollDragZoomPanelPartName, Type = typeof(FlowchartScrollDragZoomPanel))]
    [TemplatePart(Name = AlignLeftButtonPartName, Type = typeof(Button))]
    [PseudoClasses(PcDragOverValid)]
    public sealed class Flowchart : TemplatedControl
    {
        /// <summary>Format name used for step drag data in drag-and-drop operations.</summary>
        internal const string DragDataFormatName = "StepDragFormat";
        /// <summary>Maximum allowed zoom level for the flowchart.</summary>
        public const double MaxScale = 2;
        /// <summary>Template part name for the items control that hosts flowchart nodes.</summary>
        private const string ItemsControlPartName = "PART_ItemsControl";

        /// <summary>Template part name for the transparent border used for drag-over visual feedback.</summary>
        private const string TransparentDragOverlayBorderPartName = "PART_TransparentDragOverlayBorder";

        /// <summary>Template part name for the scroll, drag, and zoom panel that enables panning and zooming.</summary>
        private const string ScrollDragZoomPanelPartName = "PART_ScrollDragZoomPanel";

        /// <summary>Template part name for the align-left button that arranges selected steps in a column.</summary>
        private const string AlignLeftButtonPartName = "PART_AlignLeftButton";
        /// <summary>Pseudo-class name applied to the control when a valid step drag is over it.</summary>
        private const string PcDragOverValid = ":drag-over-valid";
        /// <summary>Virtualizing items control that hosts the flowchart nodes and arrows.</summary>
        private VirtualContainer _itemsControl;
        /// <summary>Canvas inside the items control on which nodes and arrows are drawn.</summary>
        private Canvas _canvas;

        /// <summary>Border element used to provide visual feedback during drag-over (e.g. highlight).</summary>
        private Border _transparentDragOverlayBorder;

        /// <summary>Panel that handles scroll, drag, and zoom interactions for the flowchart.</summary>
        private FlowchartScrollDragZoomPanel _scrollDragZoomPanel;

        /// <summary>Reference to the top-level window containing this control; used for keyboard events.</summary>
        private Window _parentWindow;

        /// <summary>Button that triggers left-alignment of selected steps within their column.</summary>
        private Button _alignLeftButton;
        /// <summary>Container node under the cursor during drag-over; used to avoid redundant validation calls.</summary>
        private ContainerNodeViewModel _previousDragOverContainer;
        /// <summary>Cached result of whether the current drag is over a valid drop target.</summary>
        private bool _isDragOverValid;
        private bool _itemsChangePending;
        /// <summary>Disposable composite for reactive bindings created when the template is applied.</summary>
        private CompositeDisposable _bindingsDisposable;
        /// <summary>Activation handle of the current root container node.</summary>
        private IDisposable _rootNodeActivation;

        /// <summary>
        /// Identifies the <see cref="RootStep"/> styled property.
        /// </summary>
        public static readonly StyledProperty<AbstractStep> RootStepProperty =
            AvaloniaProperty.Register<Flowchart, AbstractStep>(nameof(RootStep), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="ViewModel"/> styled property.
        /// </summary>
        public static readonly StyledProperty<FlowchartViewModel> ViewModelProperty =
            AvaloniaProperty.Register<Flowchart, FlowchartViewModel>(nameof(ViewModel), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="IsDragOver"/> styled property.
        /// </summary>
        public static readonly StyledProperty<bool> IsDragOverProperty =
            AvaloniaProperty.Register<Flowchart, bool>(nameof(IsDragOver), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="SelectedSteps"/> styled property.
        /// </summary>
        public static readonly StyledProperty<ObservableCollection<AbstractStep>> SelectedStepsProperty =
            AvaloniaProperty.Register<Flowchart, ObservableCollection<AbstractStep>>(nameof(SelectedSteps), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="CurrentExecutingStepId"/> styled property.
        /// </summary>
        public static readonly StyledProperty<string> CurrentExecutingStepIdProperty =
            AvaloniaProperty.Register<Flowchart, string>(nameof(CurrentExecutingStepId));

        /// <summary>
        /// Identifies the <see cref="Script"/> styled property.
        /// </summary>
        public static readonly StyledProperty<Script> ScriptProperty =
            AvaloniaProperty.Register<Flowchart, Script>(nameof(Script));

        /// <summary>
        /// Identifies the <see cref="RootContainerNode"/> styled property.
        /// </summary>
        public static readonly StyledProperty<ContainerNodeViewModel> RootContainerNodeProperty =
            AvaloniaProperty.Register<Flowchart, ContainerNodeViewModel>(nameof(RootContainerNode), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="IsVirtualizing"/> styled property.
        /// </summary>
        public static readonly StyledProperty<bool> IsVirtualizingProperty =
            AvaloniaProperty.Register<Flowchart, bool>(nameof(IsVirtualizing), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Identifies the <see cref="SingleNodeHeaderTemplate"/> styled property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> SingleNodeHeaderTemplateProperty =
            AvaloniaProperty.Register<Flowchart, IDataTemplate>(nameof(SingleNodeHeaderTemplate));

        /// <summary>
        /// Identifies the <see cref="ContainerNodeHeaderTemplate"/> styled property.
        /// </summary>
        public static readonly StyledProperty<IDataTemplate> ContainerNodeHeaderTemplateProperty =
            AvaloniaProperty.Register<Flowchart, IDataTemplate>(nameof(ContainerNodeHeaderTemplate));

        /// <summary>
        /// Identifies the <see cref="ToggleBreakpointCommand"/> styled property.
        /// </summary>
        public static readonly StyledProperty<ICommand> ToggleBreakpointCommandProperty =
            AvaloniaProperty.Register<Flowchart, ICommand>(nameof(ToggleBreakpointCommand));

        /// <summary>
        /// Identifies the <see cref="StartByStepCommand"/> styled property.
        /// </summary>
        public static readonly StyledProperty<ICommand> StartByStepCommandProperty =
            AvaloniaProperty.Register<Flowchart, ICommand>(nameof(StartByStepCommand));

        /// <summary>
        /// Initializes a new instance of the <see cref="Flowchart"/> class.
        /// Sets up the view model, data context, event handlers for loading, unloading, drag-and-drop, pointer movement, and exiting.
        /// </summary>
        public Flowchart()
        {
            // Each control creates its own view model. It becomes the DataContext so that template
            // bindings resolve against it.
            ViewModel = new FlowchartViewModel();
            DataContext = ViewModel;

            Loaded += HandleLoaded;
            Unloaded += HandleUnloaded;
            // Handled for both Direct and Bubble routing, so drag events raised on child nodes
            // also reach these handlers.
            AddHandler(DragDrop.DragEnterEvent, HandleDragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragOverEvent, HandleDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DragLeaveEvent, HandleDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, HandleDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            PointerExited += HandleMouseLeave;
            PointerMoved += HandleMouseMove;
        }

        /// <summary>
        /// Gets or sets the root step of the flowchart.
        /// </summary>
        public AbstractStep RootStep
        {
            get => GetValue(RootStepProperty); 
            set => SetValue(RootStepProperty, value);
        }

        /// <summary>
        /// Gets the view model for the flowchart.
        /// Created internally and used as the data context.
        /// </summary>
        public FlowchartViewModel ViewModel
        {
            get => GetValue(ViewModelProperty);
            private set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// When true, indicates that a drag-over is occurring on the flowchart background 
        /// (not over a specific node), and the flowchart is treated as the drop target.
        /// </summary>
        public bool IsDragOver
        {
            get => GetValue(IsDragOverProperty);
            private set => SetValue(IsDragOverProperty, value);
        }

        /// <summary>
        /// Collection of currently selected steps in the flowchart.
        /// </summary>
        public ObservableCollection<AbstractStep> SelectedSteps
        {
            get => GetValue(SelectedStepsProperty);
            set => SetValue(SelectedStepsProperty, value);
        }

        /// <summary>
        /// Gets or sets the ID of the step that is currently executing.
        /// Used to trigger view refreshes when the script position changes.
        /// </summary>
        public string CurrentExecutingStepId
        {
            get => GetValue(CurrentExecutingStepIdProperty);
            set => SetValue(CurrentExecutingStepIdProperty, value);
        }

        /// <summary>
        /// The loaded script (a script contains the flowchart steps and breakpoins).
        /// </summary>
        public Script Script
        {
            get => GetValue(ScriptProperty);
            set => SetValue(ScriptProperty, value);
        }

        /// <summary>
        /// The internal root container node; this is the node that appears when the flowchart loads.
        /// </summary>
        public ContainerNodeViewModel RootContainerNode
        {
            get => GetValue(RootContainerNodeProperty);
            private set => SetValue(RootContainerNodeProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether virtualization is enabled for the flowchart.
        /// Improves performance by only rendering visible nodes.
        /// </summary>
        public bool IsVirtualizing
        {
            get => GetValue(IsVirtualizingProperty);
            set => SetValue(IsVirtualizingProperty, value);
        }

        /// <summary>
        /// Gets the UI template used when rendering nodes in the flowchart.
        /// </summary>
        public IDataTemplate SingleNodeHeaderTemplate
        {
            get => GetValue(SingleNodeHeaderTemplateProperty);
            set => SetValue(SingleNodeHeaderTemplateProperty, value);
        }

        /// <summary>
        /// Gets the UI template used when rendering container nodes in the flowchart.
        /// </summary>
        public IDataTemplate ContainerNodeHeaderTemplate
        {
            get => GetValue(ContainerNodeHeaderTemplateProperty);
            set => SetValue(ContainerNodeHeaderTemplateProperty, value);
        }

        /// <summary>
        /// Invokes this command to toggle a breakpoint on the selected step or arrow(s).
        /// </summary>
        public ICommand ToggleBreakpointCommand
        {
            get => GetValue(ToggleBreakpointCommandProperty);
            set => SetValue(ToggleBreakpointCommandProperty, value);
        }

        /// <summary>
        /// Invokes this command to resume playback and stop by step execution.
        /// </summary>
        public ICommand StartByStepCommand
        {
            get => GetValue(StartByStepCommandProperty);
            set => SetValue(StartByStepCommandProperty, value);
        }

        /// <summary>
        /// Gets the canvas that serves as the drawing surface for nodes and connections.
        /// This canvas is part of the visual tree, but not the logical tree.
        /// Refreshing the items control causes the canvas to be recreated, so the references will become stale.
        /// </summary>
        internal Canvas Canvas => _canvas;
        /// <summary>
        /// Invalidates the displayed items on the canvas, forcing a redraw of visible nodes and connections.
        /// </summary>
        public void UpdateDisplayedItems() => _itemsControl?.InvalidateReality();

        //========================================
        // METHODS
        //========================================

        /// <summary>
        /// Called when the control's template has been applied.
        /// Initializes references to template parts and applies the template to child items.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            _itemsControl = e.NameScope.Find<VirtualContainer>(ItemsControlPartName);
            _transparentDragOverlayBorder = e.NameScope.Find<Border>(TransparentDragOverlayBorderPartName);
            _scrollDragZoomPanel = e.NameScope.Find<FlowchartScrollDragZoomPanel>(ScrollDragZoomPanelPartName);
            _alignLeftButton = e.NameScope.Find<Button>(AlignLeftButtonPartName);

            // The template is applied first so GetCanvas can find the canvas. SetBindings below
            // subscribes to that canvas, so it has to run after this assignment.
            _itemsControl.ApplyTemplate();
            _itemsControl.DataObjectsProvider = ViewModel.ItemsToDisplayProvider;

            _canvas = _itemsControl.GetCanvas();
             
            // The template can be applied more than once. Disposing the previous bindings stops
            // subscriptions on the old template parts from firing alongside the new ones.
            _bindingsDisposable?.Dispose();
            _bindingsDisposable = new CompositeDisposable();
            SetBindings(_bindingsDisposable);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property.Name == nameof(IsVisible))
            {
                HandleIsVisibleChanged();
            }
        }

        private void SetBindings(CompositeDisposable d)
        {
            //Trigger the initial script load
            this.WhenAnyValue(x => x.RootStep)
                .WhereNotNull()
                .Subscribe(LoadInitialScript)
                .DisposeWith(d);

            //Update the IsDragOver state when the ViewModel is updated
            this.WhenAnyValue(x => x.ViewModel.IsDragOver)
                .BindTo(this, x => x.IsDragOver)
                .DisposeWith(d);

            //Allow the user to click empty space to deselect all the steps
            var emptyCanvasClickTrigger = Observable.FromEventPattern<PointerReleasedEventArgs>(
                    handler => _canvas.PointerReleased += handler,
                    handler => _canvas.PointerReleased -= handler)
                .Where(e =>
                    e.EventArgs.InitialPressMouseButton == MouseButton.Left &&
                    e.EventArgs.Source is Canvas);

            // Releases on the area around the canvas come from the ScrollContentPresenter. Both
            // triggers check Source, so a release on a node never deselects.
            var borderShadowClickTrigger = Observable.FromEventPattern<PointerReleasedEventArgs>(
                    handler => _scrollDragZoomPanel.PointerReleased += handler,
                    handler => _scrollDragZoomPanel.PointerReleased -= handler)
                .Where(e =>
                    e.EventArgs.InitialPressMouseButton == MouseButton.Left &&
                    e.EventArgs.Source is ScrollContentPresenter);

            emptyCanvasClickTrigger
                .Merge(borderShadowClickTrigger)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel.DeselectAllCommand)
                .DisposeWith(d);

            //Bind the selection and deselection of a step to the selected
            SetSelectedStepsBindings(d);

            //Bind the canvas draw area size
            this.WhenAnyValue(x => x.ViewModel.Width)
                .BindTo(_itemsControl, x => x.MinWidth)
                .DisposeWith(d);
            // The items control is kept at least as large as the view model's content size, so the
            // scroll extent covers every node.
            this.WhenAnyValue(x => x.ViewModel.Height)
                .BindTo(_itemsControl, x => x.MinHeight)
                .DisposeWith(d);

            //Align the selected steps within the column into a single line
            Observable.FromEventPattern<RoutedEventArgs>(
                    handler => _alignLeftButton.Click += handler,
                    handler => _alignLeftButton.Click -= handler)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel.AlignStepsCommand)
                .DisposeWith(d);
            // Alignment moves nodes, so the virtualized canvas is invalidated after each execution
            // of AlignStepsCommand.
            ViewModel.AlignStepsCommand
                .WithLatestFrom(Observable.Return(this))
                .Subscribe(x => x.Item2._itemsControl?.InvalidateReality())
                .DisposeWith(d);
            // Nodes and arrows added or removed (a deletion, a drop, a connection) reach the virtualized canvas
            // once the edit that changes them is done.
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    handler => ViewModel.Items.CollectionChanged += handler,
                    handler => ViewModel.Items.CollectionChanged -= handler)
                .Where(_ => !_itemsChangePending)
                .Subscribe(_ =>
                {
                    _itemsChangePending = true;
                    Dispatcher.UIThread.Post(() =>
                    {
                        _itemsChangePending = false;
                        _itemsControl?.InvalidateReality();
                    });
                })
                .DisposeWith(d);

            //Anything that triggers a scroll, zoom or drag event will cause an invalidation of the virtualized canvas
            Observable.FromEventPattern<EventHandler, EventArgs>(
                    handler => _scrollDragZoomPanel.ScrollZoomDragChanged += handler,
                    handler => _scrollDragZoomPanel.ScrollZoomDragChanged -= handler)
                .Subscribe(x => HandleScrollZoomDragChanged(x.Sender, x.EventArgs))
                .DisposeWith(d);

            //This is mainly for when the step is dragging on the flowchart itself or when a container node is collapsed/expanded
            Observable.FromEventPattern<EventHandler, EventArgs>(
                    handler => ViewModel.NodePositionChangedOnDrag += handler,
                    handler => ViewModel.NodePositionChangedOnDrag -= handler)
                .Subscribe(x => HandleNodePositionChangedOnDrag(x.Sender, x.EventArgs))
                .DisposeWith(d);

            // One way only: the view model receives Script and never writes it back here.
            this.WhenAnyValue(x => x.Script)
                .BindTo(ViewModel, x => x.Script)
                .DisposeWith(d);

            SetPseudoClassesBindings(d);
        }

        private void SetSelectedStepsBindings(CompositeDisposable d)
        {
            if (ViewModel == null) return;

            // RefCount shares one subscription to Items between the two pipelines below.
            // AutoRefresh re-runs the filter whenever IsSelected changes, so selecting or
            // deselecting a node adds or removes its step while the node stays in Items. A node
            // that is deselected or removed from Items removes its step.
            var nodesAndArrowsChangeSet = ViewModel.Items.ToObservableChangeSet().RefCount();

            //WHENEVER A NODE IS SELECTED, ADD THE STEP IT RELATES TO INTO THE SELECTED STEPS COLLECTION
            nodesAndArrowsChangeSet
                .AutoRefresh(x => x.IsSelected)
                .Filter(x => x.IsSelected && x is IStepProvider { Step: not null })
                .Transform(x => ((IStepProvider)x).Step, transformOnRefresh: true)
                .ObserveOn(RxApp.MainThreadScheduler)
                .OnItemAdded((x) =>
                {
                    if (SelectedSteps == null) return;

                    // A node can be selected because its step was added to SelectedSteps
                    // elsewhere, and that selection then feeds back here. The Contains check keeps
                    // each step in the collection only once.
                    if (!SelectedSteps.Contains(x))
                    {
                        SelectedSteps.Add(x);
                    }
                })
                .OnItemRemoved((x) => SelectedSteps?.Remove(x))
                .Subscribe()
                .DisposeWith(d);

            //WHENEVER A NODE RELATING TO A STEP IN THE SELECTED STEPS COLLECTION IS ADDED, SELECT IT
            nodesAndArrowsChangeSet
                .OnItemAdded(x =>
                {
                    // A node added for a step that is already in SelectedSteps starts out
                    // selected, so new nodes match the shared selection.
                    if (x is IStepProvider { Step: not null } m && SelectedSteps != null && SelectedSteps.Contains(m.Step))
                    {
                        x.Select();
                    }
                })
                .Subscribe()
                .DisposeWith(d);

            //WHENEVER A STEP GETS ADDED OR REMOVED ELSEWHERE (SUCH AS FROM THE RIGHT-CLICK MENU OPTIONS)
            //UPDATE THE NODE SELECTION STATES ACCORDINGLY
            this.WhenAnyValue(x => x.SelectedSteps)
                .WhereNotNull()
                .Select(x => x.ToObservableChangeSet())
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .OnItemAdded(x =>
                {
                    // This handler runs after ObserveOn has deferred it, so the collection is
                    // checked again. A step that was added and then removed before this runs does
                    // not select its node. Switch drops changes from a SelectedSteps collection
                    // once it has been replaced.
                    if (SelectedSteps.Contains(x))
                    {
                        ViewModel.SelectStep(x);
                    }
                })
                .OnItemRemoved(x =>
                {
                    // In the same way, a step that was removed and then added back before this
                    // runs keeps its node selected.
                    if (!SelectedSteps.Contains(x))
                    {
                        ViewModel.DeselectStep(x);
                    }
                })
                .Subscribe()
                .DisposeWith(d);
        }

        /// <summary>
        /// Sets bindings for pseudo-classes.
        /// </summary>
        /// <param name="d">A CompositeDisposable object to add all of the bindings to for cleanup and managing change propagation.</param>
        private void SetPseudoClassesBindings(CompositeDisposable d)
        {
            // WhenAnyValue emits only once RootContainerNode is set, so the pseudo-class stays
            // unset until a script is loaded.
            this.WhenAnyValue(x => x.RootContainerNode.IsDragOverValid)
                .Subscribe(x => PseudoClasses.Set(PcDragOverValid, x))
                .DisposeWith(d);
        }

        private Canvas GetCanvasFrom(ItemsControl itemsControl)
        {
            itemsControl?.ApplyTemplate();

            var visualChild = itemsControl?.GetVisualChildren().FirstOrDefault();
            var presenter = visualChild?.FindDescendantOfType<ItemsPresenter>();
            presenter?.ApplyTemplate();

            var visual = presenter?.GetVisualChildren().First();
            return visual as Canvas;
        }

        /// <summary>
        /// Handles the control's loaded event and subscribes to key-down events on the parent window.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Delete is handled at window level, so it works while focus is elsewhere in the
            // window. HandleUnloaded removes the handler, so a detached flowchart no longer
            // deletes anything.
            _parentWindow = this.GetWindow();

            if (_parentWindow != null)
            {
                _parentWindow.KeyDown += HandleKeyDown;
            }
        }

        /// <summary>
        /// Handles the control's unloaded event and unsubscribes from window key-down events.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.KeyDown -= HandleKeyDown;
            }
        }

        /// <summary>
        /// Handles the drag-enter event by bringing the drag overlay to the front.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleDragEnter(object sender, DragEventArgs e)
        {
            BringDragOverlayToFront();
        }

        /// <summary>
        /// Handles the drag-over event by determining the target node or container and updating drag state.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void HandleDragOver(object sender, DragEventArgs e)
        {
            // Before the template is applied, there is no canvas to hit test against.
            if (_canvas == null)
            {
                ResetDragOverStateForAll();
                return;
            }

            // Checked before any hit testing, so drags carrying other data show the prohibited
            // cursor and clear all highlights.
            if (e.Data.Get(DragDataFormatName) == null)
            {
                //Prohibited cursor indicates no valid drop data at all
                e.DragEffects = DragDropEffects.None;
                e.Handled = true;
                ResetDragOverStateForAll();
                return;
            }

            //Get the correct target container view model to drop the step into
            if (!SetDragOverContainer(e.GetPosition(_canvas), out ContainerNodeViewModel dragOverContainer))
            {
                //Highlight the flowchart itself as the drop target
                IsDragOver = true;
                // No container is under the cursor, so the root container is validated as the
                // target and the flowchart itself is highlighted.
                dragOverContainer = RootContainerNode;
            }
            else
            {
                IsDragOver = false;
            }

            //Optimization to avoid running validation logic on every single drag-over event
            if (dragOverContainer == _previousDragOverContainer)
            {
                if (_isDragOverValid)
                {
                    e.DragEffects = DragDropEffects.Copy;
                }
                else
                {
                    e.DragEffects = DragDropEffects.None;
                }

                return;
            }

            // Recorded before the await below, so drag-over events that arrive while validation is
            // still running take the cached branch above instead of validating again.
            _previousDragOverContainer = dragOverContainer;

            //Perform validation logic
            if (e.Data.Get(DragDataFormatName) is StepDragData stepDragData)
            {
                if (dragOverContainer != null)
                {
                    // Until validation completes, the new container is treated as invalid.
                    _isDragOverValid = false;
                    e.DragEffects = DragDropEffects.None;
                    await dragOverContainer.ValidateDragOverCommand.Execute(stepDragData);
                    _isDragOverValid = dragOverContainer.IsDragOverValid; 
                }

                if (_isDragOverValid)
                {
                    e.DragEffects = DragDropEffects.Copy;
                }
                else
                {
                    e.DragEffects = DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Handles the drag-leave event by sending overlay, resetting all drag-over states.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleDragLeave(object sender, DragEventArgs e)
        {
            SendDragOverlayToBack();
            ResetDragOverStateForAll();
            _previousDragOverContainer = null;
        }

        /// <summary>
        /// Handles the drop event to complete a drag-and-drop operation.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void HandleDrop(object sender, DragEventArgs e)
        {
            // Marked handled so other handlers along the route do not process this drop again.
            e.Handled = true;
            // Drag-over state is reset first, so every return path below leaves no container
            // highlighted.
            ResetDragOverStateForAll();
            _previousDragOverContainer = null;

            if (e.Data.Get(DragDataFormatName) is not StepDragData stepDragData)
            {
                SendDragOverlayToBack();
                return;
            }
            if (_canvas == null)
            {
                SendDragOverlayToBack();
                return;
            }

            var dropPosition = e.GetPosition(_canvas);
            // The target is looked up again at the drop point without changing IsDragOver flags,
            // which were cleared above. It uses the same topmost-ZIndex rule as
            // SetDragOverContainer.
            var dragOverContainer = GetContainerUnderCursor(dropPosition);
            // The drop position is stored in canvas coordinates and narrowed to float for Vector2.
            stepDragData.DropPositionOnFlowchart = new Vector2((float)dropPosition.X, (float)dropPosition.Y);

            if (dragOverContainer != null)
            {
                // IsDragOverValid holds the result of the last validation run during drag-over. An
                // invalid target ends the drop without executing anything.
                if (!dragOverContainer.IsDragOverValid)
                {
                    SendDragOverlayToBack();
                    return;
                }
                await dragOverContainer.DropStepCommand.Execute(stepDragData);
            }
            else if (RootContainerNode != null)
            {
                // A drop on empty space targets the root container, matching the drag-over
                // fallback.
                await RootContainerNode.DropStepCommand.Execute(stepDragData);
            }

            SendDragOverlayToBack();
        }

        /// <summary>
        /// Handles the mouse leave event of the <see cref="Flowchart"/> control.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">The event arguments.</param>
        /// <remarks>
        /// This method sets the <see cref="IsDragOver"/> property to false when the mouse leaves the control.
        /// </remarks>
        private void HandleMouseLeave(object sender, PointerEventArgs e)
        {
            IsDragOver = false;
        }

        /// <summary>
        /// Handles the mouse move event of the flowchart canvas.
        /// Detects whether the mouse pointer is directly over a node, or close to it,
        /// and passes that information to the node.
        /// This information is then used by the node to determine whether to show the connector/source arrows or not.
        /// </summary>
        /// <param name="sender">The sender from the event.</param>
        /// <param name="e">The <see cref="PointerEventArgs"/> instance containing the event data.</param>
        private void HandleMouseMove(object sender, PointerEventArgs e)
        {
            // Hit testing is skipped before the template is applied and while the panel is
            // scrolling.
            if (_itemsControl == null || _scrollDragZoomPanel.IsScrolling)
            {
                return;
            }

            //Only the realized nodes are checked, starting from the topmost one
            foreach (var x in _itemsControl.RealizedItems
                         .OfType<InputElement>()
                         .OrderByDescending(x => x.ZIndex))
            {
                // Every realized node is updated and the loop never stops at the first hit, so
                // several nested nodes under the cursor can all report being within bounds.
                if (((IFlowchartItem)x).CurrentViewModel is NodeViewModel nodeVM)
                {
                    var pos = e.GetPosition(_canvas);
                    nodeVM.IsMouseWithinBounds = nodeVM.BoundsContains(new Vector2((float)pos.X, (float)pos.Y));
                    // The extra argument 25 widens the test, so IsMouseNearStep can be true while
                    // IsMouseWithinBounds is false.
                    nodeVM.IsMouseNearStep = nodeVM.BoundsContains(new Vector2((float)pos.X, (float)pos.Y), 25);
                }
            }

            // Pointer capture is taken again on every move while an arrow reports IsDragging, so
            // its pointer events keep going to that arrow.
            CaptureArrowConnectorBeingDragged(_itemsControl, e);
        }

        /// <summary>
        /// Handles the flowchart visibility changes, such as when it differs depending on the docking panel its docked in.
        ///  Used to determine when the flowchart can be zoomed.
        /// </summary>
        private void HandleIsVisibleChanged()
        {
            ViewModel.IsVisible = IsVisible;
        }

        /// <summary>
        /// Handles the key down event by invoking delete selected steps and arrows when the delete key is pressed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (ViewModel == null) return;

                await ViewModel.DeleteSelectedStepsAndArrowsCommand.Execute();
            }
        }

        /// <summary>
        /// Handles scroll-zoom-drag-changed events by updating the view model's scroll and zoom properties,
        /// then invalidating reality to refresh virtualized content.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleScrollZoomDragChanged(object sender, EventArgs e)
        {
            // The scroll state is copied into the view model as floats. The invalidation that
            // follows lets the virtualizing container draw only the nodes that are now visible.
            if (ViewModel == null || _scrollDragZoomPanel?.ScrollViewer == null) return;

            var scrollViewer = _scrollDragZoomPanel.ScrollViewer;
            ViewModel.ScrollHorizontalOffset = (float)scrollViewer.Offset.X;
            ViewModel.ScrollVerticalOffset = (float)scrollViewer.Offset.Y;
            ViewModel.ScrollZoomLevel = (float)_scrollDragZoomPanel.ZoomLevel;
            ViewModel.ScrollContentXOffset = (float)_scrollDragZoomPanel.ContentXOffset;
            ViewModel.ScrollContentYOffset = (float)_scrollDragZoomPanel.ContentYOffset;
            ViewModel.ScrollViewportWidth = (float)scrollViewer.Viewport.Width;
            ViewModel.ScrollViewportHeight = (float)scrollViewer.Viewport.Height;

            _itemsControl?.InvalidateReality();
        }

        /// <summary>
        /// Handles node position changed on drag as it pertains to the repositioning of container nodes.
        /// </summary>
        private void HandleNodePositionChangedOnDrag(object sender, EventArgs e)
        {
            if (_itemsControl == null) return;

            _itemsControl.InvalidateReality();
        }

        /// <summary>
        /// Sets the IsDragOver state of all container nodes based on the current cursor position.
        /// </summary>
        /// <param name="cursorPoint">The point where the cursor is located.</param>
        /// <param name="dragOverContainer">The outputted container that the mouse is over.</param>
        /// <returns>True if a container is under the cursor, else false.</returns>
        private bool SetDragOverContainer(Point cursorPoint, out ContainerNodeViewModel dragOverContainer)
        {
            dragOverContainer = null;

            if (_itemsControl == null) return false;

            // Containers are tested from the highest ZIndex down. The first one that contains the
            // point wins and every later one is cleared, so at most one container is flagged. For
            // example, if containers at ZIndex 3 and 1 are both under the cursor, only the ZIndex
            // 3 one gets IsDragOver.
            var itemsOrdered = _itemsControl.RealizedItems
                .OfType<IFlowchartItem>()
                .Select(x => x.CurrentViewModel as ContainerNodeViewModel)
                .Where(nodeVM => nodeVM != null)
                .OrderByDescending(nodeVM => nodeVM.ZIndex);

            var foundContainer = false;
            foreach (ContainerNodeViewModel containerVM in itemsOrdered)
            {
                if (foundContainer)
                {
                    containerVM.IsDragOver = false;
                    continue;
                }

                if (new Rect(containerVM.X, containerVM.Y, containerVM.Width, containerVM.Height).Contains(cursorPoint))
                {
                    containerVM.IsDragOver = true;
                    foundContainer = true;
                    dragOverContainer = containerVM;
                }
                else
                {
                    containerVM.IsDragOver = false;
                }
            }

            return foundContainer;
        }

        /// <summary>
        /// Gets the container node under the cursor without modifying drag-over state.
        /// </summary>
        /// <param name="cursorPoint">The cursor position.</param>
        /// <returns>The topmost container node at the cursor, or null if none.</returns>
        private ContainerNodeViewModel GetContainerUnderCursor(Point cursorPoint)
        {
            if (_itemsControl == null) return null;

            var containersAtCursor = _itemsControl.RealizedItems
                .OfType<IFlowchartItem>()
                .Select(x => x.CurrentViewModel as ContainerNodeViewModel)
                .Where(nodeVM => nodeVM != null && new Rect(nodeVM.X, nodeVM.Y, nodeVM.Width, nodeVM.Height).Contains(cursorPoint))
                .OrderByDescending(nodeVM => nodeVM.ZIndex);

            return containersAtCursor.FirstOrDefault();
        }

        /// <summary>
        /// Resets the drag-over state for the flowchart and all child containers.
        /// Used to clean up visual feedback after drag events.
        /// </summary>
        private void ResetDragOverStateForAll()
        {
            if (_canvas == null) return;

            // The loop below scans the canvas children rather than RealizedItems. When an item has
            // no current view model, it falls back to the previous one, so containers on items
            // whose view model was cleared are also reset.
            IsDragOver = false;

            //Loop through nodes
            foreach (ContainerNodeViewModel containerVM in _canvas.Children
                         .OfType<IFlowchartItem>()
                         .Select(x => x.CurrentViewModel == null ? x.PreviousViewModel as ContainerNodeViewModel : x.CurrentViewModel as ContainerNodeViewModel)
                         .Where(x => x != null))
            {
                containerVM.IsDragOver = false;
            }
        }

        /// <summary>
        /// Brings the drag overlay to the front of the visual stack.
        /// Intended to show visual highlight while dragging.
        /// </summary>
        private void BringDragOverlayToFront()
        {
            //Overlay needs to be the greatest Z-Index among all nodes for it to display on top of all steps
            if (_transparentDragOverlayBorder == null) return;

            // If the overlay is inside a Panel, update ZIndex
            if (_transparentDragOverlayBorder.Parent is Panel parentPanel)
            {
                // If the parent panel holds 12 children, the overlay gets ZIndex 13, one more than
                // the count.
                _transparentDragOverlayBorder.ZIndex = parentPanel.Children.Count + 1;
            }
        }

        /// <summary>
        /// Sends the drag overlay to the back of the visual stack.
        /// Used to reset overlay visibility after drag operations.
        /// </summary>
        private void SendDragOverlayToBack()
        {
            if (_transparentDragOverlayBorder != null)
            {
                // ZIndex 0 is restored after every drag leave and drop.
                _transparentDragOverlayBorder.ZIndex = 0;
            }
        }

        /// <summary>
        /// Captures a dragged arrow connector, preventing other elements (such as a canvas container)
        /// from capturing pointer events.
        /// </summary>
        /// <param name="itemsControl">The container holding flowchart items.</param>
        /// <param name="e">Pointer event data.</param>
        private void CaptureArrowConnectorBeingDragged(VirtualContainer itemsControl, PointerEventArgs e)
        {
            var arrowConnector = itemsControl.RealizedItems
                .OfType<ArrowConnector>()
                .FirstOrDefault(x => x.ViewModel is { IsDragging: true });
            arrowConnector?.CapturePointer(e.Pointer);
        }

        /// <summary>
        /// Loads the initial (new) script (which results in the flowchart updating its UI).
        /// </summary>
        /// <param name="newRootStep">The new root step to load.</param>
        private async void LoadInitialScript(AbstractStep newRootStep)
        {
            // The order matters here. Child nodes must exist before they can be repositioned, and
            // arrows are generated once positions are set. Activation comes last, after the tree
            // is built.
            var rootNode = new ContainerNodeViewModel(null, newRootStep, ViewModel);
            rootNode.Init();
            await rootNode.GenerateChildNodesRecursiveAsync();
            rootNode.RepositionChildNodesRecursive(false);
            rootNode.GenerateArrowsRecursive();
            _rootNodeActivation?.Dispose();
            _rootNodeActivation = rootNode.Activator.Activate();
            ViewModel.Activator.Activate();

            // The view model's Width and Height are read after the tree is laid out and applied
            // directly, in addition to the MinWidth and MinHeight bindings.
            _itemsControl.MinWidth = ViewModel.Width;
            _itemsControl.MinHeight = ViewModel.Height;
            // Assigned only after the tree is complete, so the pseudo-class binding and the drag
            // handlers never see a partly built root.
            RootContainerNode = rootNode;

            // Makes the canvas realize the new nodes, then pushes the current visibility to the
            // view model.
            _itemsControl.InvalidateReality();
            HandleIsVisibleChanged();
        }

        /// <summary>
        /// Shows the script again from its steps, after steps were added to it outside the flowchart (the activity
        /// panel, a paste).
        /// </summary>
        public async void Reload()
        {
            foreach (var item in ViewModel.Items.ToList())
                await ViewModel.RemoveItemFromFlowchartAsync(item);
            LoadInitialScript(RootStep);
        }

        /// <summary>
        /// Selects the specified step within the flowchart.
        /// </summary>
        /// <param name="step">The step to select.</param>
        /// <param name="bringIntoView">Bring the step(s) being focused on into view by scrolling towards them.</param>
        public void SelectStep(AbstractStep step, bool bringIntoView = true)
        {
            var node = ViewModel?.FindStepNode(step);

            if (node != null)
            {
                // Clear previous selection
                ViewModel.DeselectAllExceptOneItem(node);

                node.Select();

                if (bringIntoView)
                {
                    // Scroll towards the step
                    var stepBounds = new RectangleBounds(node.X, node.Y, node.Width, node.Height);
                    _scrollDragZoomPanel?.BringBoundsIntoView(stepBounds);
                }
            }
        }
    }
}
