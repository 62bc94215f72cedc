/*
 * Connects an activity tree panel to its view model while the view is active. The filter box is
 * two-way bound and the tree's items follow the view model's tree. Double-tapping a non-category
 * item invokes the add-to-script command, and left-press dragging one starts a copy drag carrying
 * a newly created step. Every subscription is disposed when the view deactivates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using VALVINOR.Logic;
using ReactiveUI;
using Studio.Controls;
using Studio.ViewModels.ProjectScreen.Panels.Activities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using UI.DragDrop;

namespace Studio.Views.ProjectScreen.Panels
{
    public partial class ActivityPanelView : ReactiveUserControl<ActivityPanelViewModel>
    {
        public ActivityPanelView()
        {
            this.InitializeComponent();

            this.WhenActivated(d =>
            {
                this.Bind(ViewModel,
                    vm => vm.FilterText,
                    v => v.FilterTextBox.Text).DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.ActivityTree,
                    v => v.ActivityTreeView.ItemsSource).DisposeWith(d);

                // The third argument, true, makes this observe double-taps even when the tree has
                // already marked them handled. Category items are filtered out, and the event is
                // marked handled before the command runs.
                ActivityTreeView
                    .GetObservable(InputElement.DoubleTappedEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble, true)
                    .Where(e =>
                    {
                        return e.Source is StyledElement s && s.DataContext is ActivityTreeItemViewModel o && o.IsNotCategory;
                    })
                    .Do(e => { e.Handled = true; })
                    .Select(e => (ActivityTreeItemViewModel)((StyledElement)e.Source).DataContext)
                    .InvokeCommand(this, v => v.ViewModel.ActivityToAddInScript)
                    .DisposeWith(d);

                this.ActivityTreeView
                    .GetDraggingPressObservable(RoutingStrategies.Tunnel)
                    .Where(e =>
                    {
                        return e.GetCurrentPoint(this).Properties.IsLeftButtonPressed &&
                        e.Source is Visual { } v &&
                        v.FindAncestorOfType<TreeViewItem>(false) is TreeViewItem treeViewItem &&
                        treeViewItem.DataContext is ActivityTreeItemViewModel itemViewModel && itemViewModel.IsNotCategory;
                    })
                    .Do(e =>
                    {
                        // An unselected pressed item is selected first, because the step below is
                        // built from SelectedItem rather than from the pressed item.
                        if (e.Source is Visual { } v &&
                            v.FindAncestorOfType<TreeViewItem>(false) is TreeViewItem { IsSelected: false } tvi)
                            this.ActivityTreeView.SelectedItem = tvi.DataContext;
                    })
                    .Select(e =>
                    {
                        // Each drag creates a fresh step. The null-forgiving cast depends on the
                        // filter and selection above.
                        AbstractStep step =
                            StepFactory.Create((ActivityTreeView.SelectedItem as ActivityTreeItemViewModel)!.Activity);

                        DataObject data = new DataObject();
                        // The payload is stored under the "StepDragFormat" key as a one-step list.
                        data.Set("StepDragFormat", new StepDragData(
                            new List<AbstractStep> { step },
                            null));

                        // Switch follows only the latest drag operation, and the empty Subscribe
                        // keeps the pipeline running.
                        return DragDrop.DoDragDrop(e, data, DragDropEffects.Copy);
                    })
                    .Switch()
                    .Subscribe()
                    .DisposeWith(d);
            });
        }
    }
}
