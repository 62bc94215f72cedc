/*
 * Binds the project-template import tab's controls to its view model while the view is active: the
 * name filter, the project list and selection, the directory path with its read-only flag, and the
 * directory-picker button. Two shared streams, reload-in-progress and master-connection state, are
 * built once in the constructor. On activation they are combined to drive the busy overlay, its
 * status text and its progress bar. Every binding is disposed when the view deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.ReactiveUI;
using Studio.ViewModels.Creation;
using ReactiveUI;

namespace Studio.Views.Creation;

public partial class ImportProjectTemplateCreationTabView : ReactiveUserControl<ImportProjectTemplateCreationTabViewModel>
{
    private readonly IObservable<bool> _isReloadingObservable;
    private readonly IObservable<bool> _isConnectedObservable;

    public ImportProjectTemplateCreationTabView()
    {
        InitializeComponent();

        // Replay(1).RefCount() lets the three activation pipelines share one upstream subscription
        // and gives each the latest value at once. The subscription ends when all three are
        // disposed and restarts on the next activation.
        _isReloadingObservable = this.WhenAnyObservable(v => v.ViewModel!.ReloadCommand.IsExecuting)
            .Replay(1).RefCount();

        _isConnectedObservable = this.WhenAnyValue(v => v.ViewModel!.IsConnectedToMaster)
            .Replay(1).RefCount();

        this.WhenActivated((d) =>
        {
            this.Bind(ViewModel, vm => vm.NameFilter, v => v.projectNameFilterTextBox.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.Projects, v => v.projectsDataGrid.ItemsSource)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedProject, v => v.projectsDataGrid.SelectedItem)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.DirectoryPath, v => v.projectDirectoryPathTextBox.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.HostViewModel.IsDirectoryPathReadOnly,
                    v => v.projectDirectoryPathTextBox.IsReadOnly)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.HostViewModel.SelectDirectoryCommand, v => v.selectDirectoryButton)
                .DisposeWith(d);

            // The page is busy if either condition holds, so not reloading but disconnected
            // (false, false) still gives true.
            _isReloadingObservable.CombineLatest(_isConnectedObservable, (isReloading, isConnected) => isReloading || !isConnected)
                .BindTo(this, v => v.pageBusyIndicator.IsBusy)
                .DisposeWith(d);

            // The text changes only when a reload starts or the connection drops; otherwise it
            // keeps the last message.
            _isReloadingObservable.Where(isReloading => isReloading)
                .Select(_ => Localization.UIElements.FileCreationWindow_LoadingTemplates)
                .Merge(
                    _isConnectedObservable.Where(isConnected => !isConnected)
                        .Select(_ => Localization.UIElements.FileCreationWindow_NotConnectedToMaster))
                .BindTo(this, v => v.pageBusyStatusTextBlock.Text)
                .DisposeWith(d);
            
            // If both conditions fire, the later event decides whether the bar shows.
            _isReloadingObservable.Where(isReloading => isReloading)
                .Select(_ => true)
                .Merge(
                    _isConnectedObservable.Where(isConnected => !isConnected)
                        .Select(_ => false))
                .BindTo(this, v => v.pageBusyStatusProgressBar.IsVisible)
                .DisposeWith(d);
        });
    }
}
