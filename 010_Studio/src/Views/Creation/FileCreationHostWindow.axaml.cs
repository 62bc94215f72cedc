/*
 * Hosts the file creation wizard. While the window is active, it binds the view model's router to
 * the routed view host and sets the title from the current page's type. It also tracks the current
 * file page's create command: that command's busy state drives the busy indicator and blocks
 * closing. The window closes with true after a create finishes, or with false on cancel. Folder
 * requests from the view model are answered with a native folder picker.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.Creation;

namespace Studio.Views.Creation;

public partial class FileCreationHostWindow : ReactiveWindow<FileCreationHostViewModel>
{
    public FileCreationHostWindow()
    {
        this.InitializeComponent();
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Router, v => v.RoutedViewHost.Router)
                .DisposeWith(d);

            // Replay(1).RefCount() shares one upstream subscription, so each later subscriber gets
            // the current page at once.
            var currentPageObservable = this.WhenAnyObservable(v => v.ViewModel.Router.CurrentViewModel).WhereNotNull().Replay(1).RefCount();
            var currentFilePageObservable = currentPageObservable.OfType<FileCreationPageViewModel>().Replay(1).RefCount();

            Observable.Merge(currentPageObservable.OfType<CreationIntroPageViewModel>().Select(_ => UIElements.CreateNewPage_Header),
                Observable.Merge(currentPageObservable.OfType<ScriptCreationPageViewModel>().Select(_ => UIElements.FileCreationWindow_ScriptCreationTitle),
                    currentPageObservable.OfType<ProjectCreationPageViewModel>().Select(_ => UIElements.FileCreationWindow_ProjectCreationTitle)))
                .BindTo(this, v => v.Title)
                .DisposeWith(d);

            // Switch follows only the latest file page's command, so a page that was navigated
            // away from no longer affects the busy state.
            var createCommandIsExecutingObservable = currentFilePageObservable.Select(x => x.CreateCommand.IsExecuting).Switch().Replay(1).RefCount();

            createCommandIsExecutingObservable
                .BindTo(this, v => v.creationBusyIndicator.IsBusy)
                .DisposeWith(d);

            // Each closing event reads the latest busy value and cancels the close while a create
            // is executing.
            Observable
                .FromEventPattern<WindowClosingEventArgs>(h => Closing += h, h => Closing -= h)
                .WithLatestFrom(createCommandIsExecutingObservable)
                .Subscribe(tuple => tuple.First.EventArgs.Cancel = tuple.Second)
                .DisposeWith(d);

            // Each create result waits for the first not-executing value before it becomes true,
            // so the window closes only after the command reports that it has finished.
            Observable.Merge(
                    currentFilePageObservable.Select(x => x.CreateCommand).Switch().Select(result => createCommandIsExecutingObservable.Where(isExecuting => !isExecuting).Take(1).Select(_ => result)).Switch().Select(_ => true),
                    currentFilePageObservable.Select(x => x.CancelCommand).Switch().Select(_ => false))
                .Subscribe(result => Close(result))
                .DisposeWith(d);

            this.BindInteraction(ViewModel,
                    vm => vm.SelectDirectoryInteraction,
                    HandleSelectDirectoryInteraction)
                .DisposeWith(d);
        });
    }

    private async Task HandleSelectDirectoryInteraction(IInteractionContext<Unit, string?> context)
    {
        var options = new FolderPickerOpenOptions { AllowMultiple = false };
        var folders = await StorageProvider.OpenFolderPickerAsync(options);
        // Outputs null when the picker returns nothing or an empty list, or when the folder has no
        // local path.
        context.SetOutput((folders?.Count ?? 0) > 0 ? folders![0].TryGetLocalPath() : null);
    }
}
