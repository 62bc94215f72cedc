using System.Collections.Specialized;
using System.ComponentModel;
using Dock.Model.Core;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Controls;
using Studio.Helpers;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Documents;
using Studio.Views.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen;

/// <summary>
/// The project screen: the panels as dock tools around the document dock, where each open script is a
/// <see cref="StudioDockDocument"/> holding its <see cref="ScriptDocumentView"/>.
/// </summary>
public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
{
    public ProjectScreenView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            var viewModel = ViewModel!;
            // Each tool's Tag holds the panel's view model of the property named by the tool's Id.
            foreach (var tool in Flatten(dockControl.Layout!).OfType<StudioDockTool>())
            {
                var property = typeof(ProjectScreenViewModel).GetProperty(tool.Id)!;
                Observable.FromEventPattern<PropertyChangedEventArgs>(viewModel, nameof(viewModel.PropertyChanged))
                    .Where(e => e.EventArgs.PropertyName == tool.Id)
                    .Select(_ => property.GetValue(viewModel))
                    .StartWith(property.GetValue(viewModel))
                    .Subscribe(panel => tool.Tag = panel!)
                    .DisposeWith(d);
            }

            // A new search brings its results' tool to the front.
            var searchTool = Flatten(dockControl.Layout!).OfType<StudioDockTool>().First(tool => tool.Id == nameof(viewModel.SearchResultPanel));
            viewModel.WhenAnyValue(vm => vm.SearchResultPanel).Where(panel => panel != null)
                .Subscribe(_ => dockControl.Factory!.SetActiveDockable(searchTool))
                .DisposeWith(d);

            foreach (var document in viewModel.Documents)
            {
                AddDocument(document);
            }

            Observable.FromEventPattern<NotifyCollectionChangedEventArgs>(viewModel.Documents, nameof(viewModel.Documents.CollectionChanged))
                .Subscribe(e =>
                {
                    foreach (ScriptDocumentViewModel document in e.EventArgs.NewItems ?? Array.Empty<object>())
                    {
                        AddDocument(document);
                    }

                    foreach (ScriptDocumentViewModel document in e.EventArgs.OldItems ?? Array.Empty<object>())
                    {
                        if (FindDocument(document) is { } dockable)
                        {
                            dockControl.Factory!.RemoveDockable(dockable, false);
                        }
                    }
                })
                .DisposeWith(d);

            viewModel.WhenAnyValue(vm => vm.ActiveDocument)
                .Subscribe(document =>
                {
                    if (document != null && FindDocument(document) is { } dockable)
                    {
                        dockControl.Factory!.SetActiveDockable(dockable);
                    }
                })
                .DisposeWith(d);

            Observable.FromEventPattern<Dock.Model.Core.Events.ActiveDockableChangedEventArgs>(dockControl.Factory!, nameof(Dock.Model.Core.IFactory.ActiveDockableChanged))
                .Select(e => (e.EventArgs.Dockable as StudioDockDocument)?.Tag as ScriptDocumentViewModel)
                .Where(document => document != null)
                .Subscribe(document => viewModel.ActiveDocument = document)
                .DisposeWith(d);

            // Collapse the Studio: while a run goes on (not paused), the main window is minimized or hidden, as set,
            // and comes back as it was when the run pauses or ends.
            WindowState? restoreState = null;
            viewModel.WhenAnyValue(vm => vm.Run.IsRunning, vm => vm.Run.IsPaused, (running, paused) => running && !paused)
                .Subscribe(collapse =>
                {
                    var mode = ApplicationSettings.Default.CollapseMode;
                    if (TopLevel.GetTopLevel(this) is not Window window)
                    {
                        return;
                    }

                    if (collapse && restoreState == null && mode != CollapseMode.None)
                    {
                        restoreState = window.WindowState;
                        if (mode == CollapseMode.Hide)
                        {
                            window.Hide();
                        }
                        else
                        {
                            window.WindowState = WindowState.Minimized;
                        }
                    }
                    else if (!collapse && restoreState is { } state)
                    {
                        restoreState = null;
                        window.Show();
                        // Set again: a hidden window may have lost its state with the window manager.
                        window.WindowState = WindowState.Normal;
                        window.WindowState = state;
                    }
                })
                .DisposeWith(d);

            viewModel.ShowSaveFileDialog.RegisterHandler(async context =>
            {
                var storage = TopLevel.GetTopLevel(this)!.StorageProvider;
                var folder = Path.GetDirectoryName(context.Input);
                var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    SuggestedFileName = Path.GetFileName(context.Input),
                    DefaultExtension = FileExtensions.Evvivio,
                    SuggestedStartLocation = string.IsNullOrEmpty(folder) ? null : await storage.TryGetFolderFromPathAsync(folder),
                });
                context.SetOutput(file?.TryGetLocalPath());
            }).DisposeWith(d);

            if (viewModel.RestorePackages is { } restore)
            {
                viewModel.RestorePackages = null;
                new Tools.DependencyManager.RestorePackageView { ViewModel = restore }.ShowDialog((Window)TopLevel.GetTopLevel(this)!);
            }

            viewModel.ProjectTreePanel.MainContent.ShowRenameFileDialog.RegisterHandler(async context =>
            {
                var window = new RenameFileView { ViewModel = context.Input };
                context.SetOutput(await window.ShowDialog<bool>((Window)TopLevel.GetTopLevel(this)!));
            }).DisposeWith(d);
        });
    }

    private static IEnumerable<IDockable> Flatten(IDockable dockable) =>
        (dockable as IDock)?.VisibleDockables?.SelectMany(Flatten).Prepend(dockable) ?? new[] { dockable };

    private StudioDockDocument? FindDocument(ScriptDocumentViewModel document) =>
        documentDock.VisibleDockables?.OfType<StudioDockDocument>().FirstOrDefault(dockable => dockable.Tag == document);

    private void AddDocument(ScriptDocumentViewModel document)
    {
        if (FindDocument(document) != null)
        {
            return;
        }

        var dockable = new StudioDockDocument
        {
            Id = document.Path ?? document.Name,
            Title = document.Title,
            Tag = document,
            Content = new ScriptDocumentView { ViewModel = document },
        };
        document.WhenAnyValue(x => x.Title).Subscribe(title => dockable.Title = title);
        dockable.Closed += (_, _) => ViewModel?.CloseDocument.Execute(document).Subscribe();
        dockControl.Factory!.AddDockable(documentDock, dockable);
        dockControl.Factory.SetActiveDockable(dockable);
    }
}
