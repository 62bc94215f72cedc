/*
 * Binds the project grid, busy indicator and buttons to the view model while the view is active,
 * and closes the window with a true result when Confirm produces a value; every subscription is
 * disposed on deactivation.
 */
using System;
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using Studio.ViewModels.Master;
using ReactiveUI;

namespace Studio.Views.Master;

public partial class MasterProjectSelectionView : ReactiveUserControl<MasterProjectSelectionViewModel>
{
    public MasterProjectSelectionView()
    {
        InitializeComponent();
        
        this.WhenActivated(d =>
        {
            // The busy indicator shows only while LoadProjects is executing.
            this.WhenAnyObservable(v => v.ViewModel!.LoadProjects.IsExecuting)
                .BindTo(this, v => v.busyStatusIndicator.IsBusy)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.Projects, v => v.projectsDataGrid.ItemsSource).DisposeWith(d);
            // Two-way binding: picking a row sets SelectedProject, and view-model changes move the
            // grid selection.
            this.Bind(ViewModel, vm => vm.SelectedProject, v => v.projectsDataGrid.SelectedItem).DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CancelLoading, v => v.busyStatusCancelButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.Confirm, v => v.confirmButton).DisposeWith(d);

            // Each value the Confirm command emits closes the window returned by GetWindow.
            this.WhenAnyObservable(v => v.ViewModel!.Confirm)
                .Subscribe(_ =>
                {
                    this.GetWindow().Close(true);
                }).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.GoBack, v => v.backButton).DisposeWith(d);
        });
    }
}
