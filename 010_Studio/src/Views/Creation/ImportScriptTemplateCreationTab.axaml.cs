/*
 * Connects the import-script-template tab to its view model while the view is active, with two-way
 * bindings for the name, filter, directory and selected template, a one-way binding for the
 * template list, and a directory-picker command. It derives a busy overlay from two shared
 * streams, one for the reload command running and one for the master connection. All bindings are
 * registered inside the activation block, so they are disposed when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.Creation;

namespace Studio.Views.Creation
{
    public partial class ImportScriptTemplateCreationTab : ReactiveUserControl<ImportScriptTemplateCreationTabViewModel>
    {
        /// <summary>
        /// Replay(1).RefCount() lets the three consumers below share one subscription to the
        /// view-model source and replays its latest value to each later subscriber; the source
        /// subscription is dropped once all consumers are disposed.
        /// </summary>
        private readonly IObservable<bool> _isReloadingObservable;
        private readonly IObservable<bool> _isConnectedObservable;

        public ImportScriptTemplateCreationTab()
        {
            InitializeComponent(true);

            // WhenAnyObservable re-subscribes to IsExecuting whenever ViewModel or its
            // ReloadCommand is replaced.
            _isReloadingObservable = this
                .WhenAnyObservable(v => v.ViewModel.ReloadCommand.IsExecuting)
                .Replay(1)
                .RefCount();
            
            _isConnectedObservable = this
                .WhenAnyValue(v => v.ViewModel.IsConnectedToMaster)
                .Replay(1)
                .RefCount();
            
            this.WhenActivated(
                d =>
                {
                    this.Bind(
                            this.ViewModel,
                            vm => vm.ScriptName,
                            v => v.fileNameTextBox.Text)
                        .DisposeWith(d);

                    this.Bind(
                            this.ViewModel,
                            vm => vm.NameFilter,
                            v => v.scriptNameFilterTextBox.Text)
                        .DisposeWith(d);

                    this.OneWayBind(
                            this.ViewModel,
                            vm => vm.Templates,
                            v => v.scriptsDataGrid.ItemsSource)
                        .DisposeWith(d);

                    this.Bind(
                            this.ViewModel,
                            vm => vm.SelectedScriptTemplate,
                            v => v.scriptsDataGrid.SelectedItem)
                        .DisposeWith(d);

                    this.Bind(
                            this.ViewModel,
                            vm => vm.ScriptDirectoryPath,
                            v => v.scriptDirectoryPathTextBox.Text)
                        .DisposeWith(d);

                    this.OneWayBind(
                            this.ViewModel,
                            vm => vm.HostViewModel.IsDirectoryPathReadOnly,
                            v => v.scriptDirectoryPathTextBox.IsReadOnly)
                        .DisposeWith(d);

                    this.BindCommand(
                            this.ViewModel,
                            vm => vm.HostViewModel.SelectDirectoryCommand,
                            v => v.selectDirectoryButton)
                        .DisposeWith(d);
                    
                    // Busy while reloading or disconnected. For example, with isReloading false
                    // and isConnected false the result is true; with false and true the overlay
                    // clears.
                    _isReloadingObservable.CombineLatest(_isConnectedObservable, (isReloading, isConnected) => 
                            isReloading || !isConnected)
                        .BindTo(this, v => v.pageBusyIndicator.IsBusy)
                        .DisposeWith(d);

                    // The text is set only when a state turns busy, so it keeps its last message
                    // after that state ends. When both states are busy, whichever stream emitted
                    // last decides the message.
                    Observable.Merge(
                            _isReloadingObservable.Where(isReloading => isReloading).Select(_ => UIElements.FileCreationWindow_LoadingTemplates),
                            _isConnectedObservable.Where(isConnected => !isConnected).Select(_ => UIElements.FileCreationWindow_NotConnectedToMaster))
                            .BindTo(this, v => v.pageBusyStatusTextBlock.Text)
                            .DisposeWith(d);
                    
                    // A reload shows the progress bar and a disconnect hides it. Neither state
                    // ending changes its visibility.
                    Observable.Merge(
                            _isReloadingObservable.Where(isReloading => isReloading).Select(_ => true),
                            _isConnectedObservable.Where(isConnected => !isConnected).Select(_ => false))
                            .BindTo(this, v => v.pageBusyStatusProgressBar.IsVisible)
                            .DisposeWith(d);
                    
                });
        }
    }
}
