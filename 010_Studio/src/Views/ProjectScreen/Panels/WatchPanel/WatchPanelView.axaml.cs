/*
 * Shows the view model's watch items in a data grid with two-way selection and runs the view
 * model's delete command when Delete is pressed. Row buttons append a blank item or open an object
 * browser on an item's computed value.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Interactivity;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Avalonia.Input;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Helpers;
using Avalonia;
using Studio.Controls;
using VALVINOR;

namespace Studio.Views.ProjectScreen.Panels.WatchPanel;

public partial class WatchPanelView : ReactiveUserControl<WatchPanelViewModel>
{
    public WatchPanelView()
    {
        InitializeComponent();

        // The bindings and key subscription exist only while the view is active; disposing them
        // with d removes them on deactivation.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Items, v => v.WatchDataGrid.ItemsSource)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedItem, v => v.WatchDataGrid.SelectedItem)
                .DisposeWith(d);

            // The key press is marked handled so it goes no further, then mapped to Unit to feed
            // the command.
            this.GetObservable(KeyDownEvent)
                .Where(x => x.Key == Key.Delete)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.DeleteItemCommand)
                .DisposeWith(d);
        });
    }

    public void AuditButton_Click(object? sender, RoutedEventArgs args)
    {
        // The button's DataContext is the watch item of the row that was clicked.
        var itemVM = (sender as Button)?.DataContext as WatchPanelItemViewModel;
        var value = itemVM?.ComputedValue;
        var window = ObjectBrowserWindowCreator.Create(new ObjectExplorerViewModel(value), this.GetWindow());
        // The title joins the watch expression with the value's runtime type as formatted by
        // Representation.
        window.Title = itemVM?.Expression + " (" + value!.GetType().Representation() + ")";
        window.Show(this.GetWindow());
    }

    public void AddItemButton_Click(object? sender, RoutedEventArgs args)
    {
        ViewModel?.Items.Add(new WatchPanelItemViewModel());
    }
}
