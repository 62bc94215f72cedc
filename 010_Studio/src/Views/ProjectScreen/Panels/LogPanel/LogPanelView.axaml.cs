/*
 * Wires the log panel to its view model while activated: the list box shows the log collection,
 * its selection syncs both ways, and a button and a menu item run the clear and navigate commands.
 */
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels.LogPanel;

public partial class LogPanelView : ReactiveUserControl<LogPanelViewModel>
{
    public LogPanelView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // Map properties
            this.OneWayBind(ViewModel,
                  vm => vm.Logs,
                  v => v.LogItemsListBox.ItemsSource).DisposeWith(disposables);

            // Two-way: list clicks update SelectedItem, and view model changes to it move the list
            // selection.
            this.Bind(ViewModel,
                  vm => vm.SelectedItem,
                  v => v.LogItemsListBox.SelectedItem).DisposeWith(disposables);

            // Map commands
            this.BindCommand(ViewModel,
                  vm => vm.ClearLogs,
                  v => v.ClearLogsButton,
                  null).DisposeWith(disposables);

            // Map commands
            this.BindCommand(ViewModel,
                  vm => vm.NavigateToStep,
                  v => v.GoToMenuItem).DisposeWith(disposables);
        });
    }
}
