/*
 * Binds the import tab's view model to its controls each time the view is activated: the name
 * filter, the project grid and its selection, the directory path with its read-only flag, and the
 * select-directory button. Two shared observables, one for reloading and one for the master
 * connection, drive a busy indicator together with its status text and progress bar.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.Creation;

namespace Studio.Views.Creation;

public partial class ImportProjectCreationTabView : ReactiveUserControl<ImportProjectCreationTabViewModel>
{
    private readonly IObservable<bool> _isReloadingObservable;
    private readonly IObservable<bool> _isConnectedObservable;

    public ImportProjectCreationTabView()
    {
        InitializeComponent();

        // Replay(1).RefCount() lets the three bindings below share one subscription, and each
        // binding gets the latest value as soon as it subscribes.
        _isReloadingObservable = this.WhenAnyObservable(vm => vm.ViewModel!.ReloadCommand.IsExecuting).Replay(1).RefCount();
        _isConnectedObservable = this.WhenAnyValue(v => v.ViewModel!.IsConnectedToMaster).Replay(1).RefCount();

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel,
                vm => vm.NameFilter,
                v => v.projectNameFilterTextBox.Text).DisposeWith(d);

            this.OneWayBind(ViewModel,
                vm => vm.Projects,
                v => v.projectsDataGrid.ItemsSource).DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.SelectedProject,
                v => v.projectsDataGrid.SelectedItem).DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.DirectoryPath,
                v => v.projectDirectoryPathTextBox.Text).DisposeWith(d);

            this.OneWayBind(ViewModel,
                x => x.HostViewModel.IsDirectoryPathReadOnly,
                x => x.projectDirectoryPathTextBox.IsReadOnly).DisposeWith(d);

            this.BindCommand(ViewModel,
                vm => vm.HostViewModel.SelectDirectoryCommand,
                v => v.selectDirectoryButton).DisposeWith(d);

            // The indicator is busy whenever a reload runs or the connection is down. For example,
            // connected and reloading gives true || !true, which is true.
            _isReloadingObservable.CombineLatest(_isConnectedObservable, (isReloading, isConnected) => isReloading || !isConnected)
                .BindTo(this, v => v.pageBusyIndicator.IsBusy).DisposeWith(d);

            // Only reload starts and disconnections emit a value, so the text shows whichever came
            // last. It is not cleared when that condition ends.
            _isReloadingObservable.Where(isReloading => isReloading).Select(_ => Localization.UIElements.FileCreationWindow_LoadingTemplates)
                .Merge(_isConnectedObservable.Where(isConnected => !isConnected).Select(_ => Localization.UIElements.FileCreationWindow_NotConnectedToMaster))
                .BindTo(this, v => v.pageBusyStatusTextBlock.Text).DisposeWith(d);

            // The progress bar is shown for loading and hidden for disconnection. The later of the
            // two events decides.
            _isReloadingObservable.Where(isReloading => isReloading).Select(_ => true)
                .Merge(_isConnectedObservable.Where(isConnected => !isConnected).Select(_ => false))
                .BindTo(this, v => v.pageBusyStatusProgressBar.IsVisible).DisposeWith(d);
        });
    }
}
