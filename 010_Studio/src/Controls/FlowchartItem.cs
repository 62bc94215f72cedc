/*
 * Base for canvas controls that are recycled across view models. Callers bind a view model with
 * SetRealizedState and release it with SetVirtualizedState; each call is ignored if the control is
 * already in that state, and each records the outgoing view model. Applying the template finds the
 * owning Flowchart, lets subclasses find their parts, copies visibility, z-order and selection,
 * and activates subclass bindings. Load and unload activate and deactivate those bindings again.
 * View-model property changes are marshalled to the UI thread, and a click that ends where it
 * began runs the select command.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Studio.Behaviors;
using Studio.ViewModels.Flowcharts;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;

namespace Studio.Controls
{
    [PseudoClasses(PcSelected)]
    public abstract class FlowchartItem<T> : TemplatedControl, IFlowchartItem
        where T : FlowchartItemViewModel
    {
        #region Constants
        private const string PcSelected = ":selected";
        #endregion


        #region Properties and Indexers
        public static readonly StyledProperty<T?> ViewModelProperty =
            AvaloniaProperty.Register<FlowchartItem<T>, T?>(nameof(ViewModel), null);

        public static readonly StyledProperty<bool> IsDragOverProperty =
            AvaloniaProperty.Register<FlowchartItem<T>, bool>(nameof(IsDragOver));

        public T? ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public bool IsDragOver
        {
            get => GetValue(IsDragOverProperty);
            set => SetValue(IsDragOverProperty, value);
        }

        public FlowchartItemViewModel? CurrentViewModel => ViewModel;
        public FlowchartItemViewModel? PreviousViewModel => _previousViewModel;

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual RepositionBehavior? RepositionBehavior { get; }

        #endregion



        #region Members
        /// <summary>
        /// Set when the template is applied, to the nearest Flowchart among the visual ancestors.
        /// </summary>
        protected Flowchart? _flowchart;
        /// <summary>
        /// Created on each activation and disposed on deactivation; it holds whatever OnActivate
        /// registers.
        /// </summary>
        protected CompositeDisposable? _bindingsDisposable;

        private protected bool _isTemplateApplied;
        private protected bool _isActivated;
        /// <summary>
        /// Screen position of the last press, compared with the release position to tell a click
        /// from a drag.
        /// </summary>
        private Point _mouseDownPos;
        private VirtualizationState _virtualizationState;
        private FlowchartItemViewModel? _previousViewModel;
        #endregion



        #region Constructors
        protected FlowchartItem()
        {
            Focusable = true;

            Loaded += HandleLoaded;
            Unloaded += HandleUnloaded;

            PointerPressed += HandleMouseDown;
            PointerReleased += HandleMouseUp;
        }
        #endregion


        #region Interface Implementations

        public void SetRealizedState(FlowchartItemViewModel newViewModel)
        {
            // While realized, a second call is ignored, so it cannot swap in a different view
            // model without virtualizing first.
            if (_virtualizationState == VirtualizationState.Realized)
                return;

            _virtualizationState = VirtualizationState.Realized;
            // After SetVirtualizedState, ViewModel is already null, so that is what gets recorded
            // here.
            _previousViewModel = ViewModel;

            // The cast throws InvalidCastException if the view model is not a T.
            DataContext = newViewModel;
            ViewModel = (T)newViewModel;
            ViewModel.IsDisplayed = true;

            OnRealized(ViewModel);
        }

        public void SetVirtualizedState()
        {
            if (_virtualizationState == VirtualizationState.Virtualized)
                return;

            _virtualizationState = VirtualizationState.Virtualized;
            _previousViewModel = ViewModel;

            // The state still switches with no view model bound, so a later SetRealizedState is
            // not blocked.
            if (ViewModel == null)
                return;

            ViewModel.IsDisplayed = false;
            // Unhooks before clearing, so OnVirtualized gets the same instance its handlers were
            // attached to.
            OnVirtualized(ViewModel);

            DataContext = null;
            ViewModel = null;
        }


        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            // First throws InvalidOperationException if the control is not inside a Flowchart.
            _flowchart = this.GetVisualAncestors().OfType<Flowchart>().First();

            FindTemplateParts(e);

            _isTemplateApplied = true;

            // Catches up on a view model that was realized before the template existed, since
            // OnRealized skipped syncing then.
            if (ViewModel != null)
                SyncPropertiesWithViewModel(ViewModel);

            // Activate also runs on Loaded; the _isActivated guard makes whichever call comes
            // second do nothing.
            Activate();
        }
        #endregion


        #region Virtual and abstract methods
        private protected virtual void FindTemplateParts(TemplateAppliedEventArgs e) { }
        private protected virtual void OnActivate(CompositeDisposable d) { }
        private protected virtual void OnDeactivate() { }

        private protected virtual void OnRealized(T viewModel)
        {
            if (_isTemplateApplied)
                SyncPropertiesWithViewModel(viewModel);

            // This only turns visibility on; when the template is missing and the view model is
            // hidden, the control stays hidden from its last virtualization.
            if (viewModel.IsVisible)
                IsVisible = true;

            IsHitTestVisible = true;

            viewModel.PropertyChanged += HandleViewModelPropertyChanged;
            viewModel.BoundsChanged += HandleViewModelBoundsChanged;
        }

        private protected virtual void OnVirtualized(T viewModel)
        {
            IsVisible = false;
            IsHitTestVisible = false;

            viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            viewModel.BoundsChanged -= HandleViewModelBoundsChanged;
        }

        /// <summary>
        /// Handles only these three properties and ignores the rest; overrides can react to more.
        /// </summary>
        private protected virtual void ViewModelPropertyChanged(T viewModel, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FlowchartItemViewModel.IsVisible))
                IsVisible = viewModel.IsVisible;

            if (e.PropertyName == nameof(FlowchartItemViewModel.ZIndex))
                ZIndex = viewModel.ZIndex;

            if (e.PropertyName == nameof(FlowchartItemViewModel.IsSelected))
                PseudoClasses.Set(PcSelected, viewModel.IsSelected);
        }

        private protected virtual void UpdateBounds(T viewModel, BoundsChangedEventArgs e) { }

        private protected virtual void SyncPropertiesWithViewModel(T viewModel)
        {
            IsVisible = viewModel.IsVisible;
            ZIndex = viewModel.ZIndex;
            PseudoClasses.Set(PcSelected, viewModel.IsSelected);
        }
        #endregion


        #region Methods
        private void Activate()
        {
            // The guard keeps OnActivate from registering its subscriptions twice.
            if (!_isTemplateApplied || _isActivated)
                return;

            _bindingsDisposable = new CompositeDisposable();
            OnActivate(_bindingsDisposable);
            _isActivated = true;
        }

        private void Deactivate()
        {
            // A disposed CompositeDisposable disposes anything added to it later, which is why
            // Activate always creates a new one.
            _bindingsDisposable?.Dispose();

            OnDeactivate();
            _isActivated = false;
        }


        private void HandleLoaded(object? sender, RoutedEventArgs e)
        {
            Activate();
        }

        private void HandleUnloaded(object? sender, RoutedEventArgs e)
        {
            Deactivate();
        }

        private void HandleMouseDown(object? sender, PointerPressedEventArgs e)
        {
            // ToPoint(1) turns the pixel position into a Point at scale 1, so positions are whole
            // numbers and compare exactly.
            _mouseDownPos = this.PointToScreen(e.GetPosition(this)).ToPoint(1);
        }

        private async void HandleMouseUp(object? sender, PointerReleasedEventArgs e)
        {
            // Positions must match exactly, so a move of even one pixel between press and release
            // counts as a drag and selects nothing.
            if (ViewModel != null && _mouseDownPos == this.PointToScreen(e.GetPosition(this)).ToPoint(1))
            {
                // Passes true only when Control is the sole modifier; Control plus Shift passes
                // false.
                await ViewModel.SelectCommand.Execute(e.KeyModifiers == KeyModifiers.Control);
            }
        }


        private void HandleViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The handler runs later on the UI thread, so ViewModel is checked again because the
            // control may have been virtualized in between. The check uses the currently bound
            // view model, not the sender.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (ViewModel is null)
                    return;

                ViewModelPropertyChanged(ViewModel, e);
            });
        }

        private void HandleViewModelBoundsChanged(object? sender, BoundsChangedEventArgs e)
        {
            // Unlike property changes, bounds updates run synchronously on whichever thread raises
            // them.
            if (ViewModel is null)
                return;

            UpdateBounds(ViewModel, e);
        }
        #endregion
    }
}
