/*
 * Shows a breakpoint list as a reactive Avalonia view over BreakpointsPanelViewModel, wiring
 * everything only while the view is active. On activation it binds the grid's rows, selection and
 * command buttons, keeps the three radio buttons and the view model's DisplayType in step both
 * ways, and turns the Delete key and double taps on the grid into view-model commands. Every
 * subscription is tied to the activation scope, so all are dropped on deactivation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using Studio.ViewModels.ProjectScreen.Panels;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System.Reactive.Linq;
using Avalonia.Input;
using Avalonia.Interactivity;
using Studio.ViewModels.ProjectScreen.Panels.Enums;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace Studio.Views.ProjectScreen.Panels
{
    public partial class BreakpointsPanelView : ReactiveUserControl<BreakpointsPanelViewModel>
    {
        public BreakpointsPanelView()
        {
            InitializeComponent();

            // Each binding is disposed with d, so reactivating the view creates fresh bindings
            // instead of stacking duplicates.
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Breakpoints, v => v.breakpointsDataGrid.ItemsSource).DisposeWith(d);

                // Two-way, so picking a row updates the view model and a view-model change moves
                // the grid selection.
                this.Bind(ViewModel, vm => vm.SelectedBreakpoint, v => v.breakpointsDataGrid.SelectedItem).DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.RemoveAllBreakpoints, v => v.removeAllButton).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.RemoveBreakpointFromStep, v => v.removeBreakpointMenuItem).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.FocusOnStep, v => v.navigateToStepMenuItem).DisposeWith(d);

                // Each flag compares against one enum value, so a known DisplayType checks exactly
                // one radio button.
                this.WhenAnyValue(vm => vm.ViewModel!.DisplayType).Subscribe(displayType =>
                {
                    allRadioButton.IsChecked = displayType == BreakpointDisplayType.All;
                    projectRadioButton.IsChecked = displayType == BreakpointDisplayType.Project;
                    scriptRadioButton.IsChecked = displayType == BreakpointDisplayType.Script;
                }).DisposeWith(d);

                // Only the Checked event is observed, so the view model is updated when a button
                // becomes checked.
                allRadioButton.GetObservable(ToggleButton.CheckedEvent).Subscribe(_ =>
                {
                    ViewModel!.DisplayType = BreakpointDisplayType.All;
                }).DisposeWith(d);

                projectRadioButton.GetObservable(ToggleButton.CheckedEvent).Subscribe(_ =>
                {
                    ViewModel!.DisplayType = BreakpointDisplayType.Project;
                }).DisposeWith(d);

                scriptRadioButton.GetObservable(ToggleButton.CheckedEvent).Subscribe(_ =>
                {
                    ViewModel!.DisplayType = BreakpointDisplayType.Script;
                }).DisposeWith(d);

                // Listening on Direct and Bubble also catches keys raised inside the grid's cells;
                // marking the event Handled stops outer handlers from acting on the same Delete
                // press.
                breakpointsDataGrid.GetObservable(InputElement.KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble).Where(e => e.Key == Key.Delete)
                    .Do(e => e.Handled = true)
                    .Select(_ => Unit.Default).InvokeCommand(this, v => v.ViewModel!.RemoveBreakpointFromStep).DisposeWith(d);

                breakpointsDataGrid.GetObservable(InputElement.DoubleTappedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
                    .Select(_ => Unit.Default).InvokeCommand(this, v => v.ViewModel!.FocusOnStep).DisposeWith(d);
            });
        }
    }
}
