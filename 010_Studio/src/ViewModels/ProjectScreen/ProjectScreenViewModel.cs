using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Threading;
using ReactiveUI;
using Studio.Helpers;
using Studio.Interactions;
using Studio.Project;
using Studio.Settings;
using Studio.Notifications;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Panels.Enums;
using Studio.ViewModels.ProjectScreen.Panels.Notifications;
using Studio.ViewModels.ProjectScreen.Search.Result;
using Splat;
using VALVINOR.Engine;
using VALVINOR.Engine.Enums;
using VALVINOR.Enums;
using VALVINOR.Logic;
using Studio.ViewModels.ProjectScreen.Panels.Activities;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>
/// The working screen: the open project (its tree), the open scripts as documents and the panels around them. The
/// main window's router navigates here when a file opens; closing asks, through <see cref="SaveOrDiscardChanges"/>,
/// whether unsaved changes are saved, dropped, or the close is cancelled.
/// </summary>
public class ProjectScreenViewModel : ReactiveObject, IRoutableViewModel
{
    private static readonly string[] EngineNamespaces = Coder.DefaultNamespaces.ToArray();
    private readonly IStudioNotificationManager _notifications;
    private ProjectTreeViewModel? _projectTree;
    private ScriptDocumentViewModel? _activeDocument;
    private object? _activityPanel, _stepPropertiesPanel, _variablesPanel, _userVariablesPanel, _parametersPanel,
        _namespacesPanel, _contextVariablesPanel, _watchPanel, _logPanel, _breakpointsPanel, _searchResultPanel, _notificationPanel;

    public ProjectScreenViewModel(IScreen hostScreen)
    {
        HostScreen = hostScreen;
        ProjectTreePanel = new ProjectTreePanelViewModel(this);
        var notifications = _notifications = Locator.Current.GetService<IStudioNotificationManager>() ?? new StudioNotificationManager();
        Run = new ScriptRunViewModel(() => ActiveDocument?.Script, notifications, NavigateToStep);
        LogPanel = Run.Log;
        ContextVariablesPanel = Run.ContextVariables;
        WatchPanel = Run.Watch;
        NotificationPanel = new NotificationPanelViewModel(notifications);
        BreakpointsPanel = Breakpoints = new BreakpointsPanelViewModel(type => type == BreakpointDisplayType.Script
            ? (ActiveDocument is { } active ? new[] { active.Script } : Array.Empty<Script>())
            : Documents.Select(d => d.Script), NavigateToStep);
        Search = ReactiveCommand.Create<string>(text => SearchResultPanel = new SearchResultViewModel(text, () => Documents.Select(d => d.Script),
            NavigateToStep, (script, _) => NavigateToStep(script, script.RootStep)));
        var activityPanel = new ActivityPanelViewModel();
        activityPanel.ActivityToAddInScript.Subscribe(step => ActiveDocument?.AddStep(step));
        ActivityPanel = activityPanel;
        var stepPropertiesPanel = new StepPropertiesPanelViewModel();
        this.WhenAnyValue(x => x.ActiveDocument).BindTo(stepPropertiesPanel, p => p.ScriptDocument);
        this.WhenAnyValue(x => x.Run.ContextVariables.Context).BindTo(stepPropertiesPanel, p => p.ScriptContext);
        this.WhenAnyValue(x => x.Run.IsRunning, x => x.Run.IsPaused, (running, paused) => running && !paused).BindTo(stepPropertiesPanel, p => p.IsContextDisabled);
        StepPropertiesPanel = stepPropertiesPanel;
        var hasDocument = this.WhenAnyValue(x => x.ActiveDocument).Select(doc => doc != null);
        // The variables, parameters and namespaces panels show the active script; their changes mark it changed.
        this.WhenAnyValue(x => x.ActiveDocument).Subscribe(doc =>
        {
            Action changed = () => doc!.IsChanged = true;
            VariablesPanel = doc is null ? null : new VariablesPanelViewModel(doc.Script);
            UserVariablesPanel = doc is null ? null : new UserVariablesPanelViewModel(doc.Script, changed);
            ParametersPanel = doc is null ? null : new ScriptParametersPanelViewModel(doc.Script, changed);
            NamespacesPanel = doc is null ? null : new NamespacesPanelViewModel(doc.Script, ProjectTree, ProjectTree?.Project.Namespaces, changed);
        });
        // The open project's namespaces are imported, beside the engine's, into every expression that runs or compiles.
        this.WhenAnyValue(x => x.ProjectTree).Subscribe(tree =>
        {
            void Import() => Coder.SetNamespaces(EngineNamespaces.Concat(tree?.Project.Namespaces ?? []).Distinct());
            Import();
            if (tree != null)
            {
                tree.Project.Namespaces.CollectionChanged += (_, _) => Import();
            }
        });
        // The project's NuGet packages are loaded for its scripts; missing ones are offered for restore.
        this.WhenAnyValue(x => x.ProjectTree).WhereNotNull().Subscribe(tree =>
        {
            var packages = new ProjectPackages(tree.Project);
            if (packages.HasMissing)
            {
                RestorePackages = new Tools.DependencyManager.RestorePackageViewModel(tree.Project);
            }
            else
            {
                packages.Load();
            }
        });
        Save = ReactiveCommand.Create(SaveAll);
        // Autosave: while the setting is on, this screen's changes are saved, as Save does, every interval it names.
        var autoSaveSeconds = 0;
        Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ => Dispatcher.UIThread.Post(() =>
        {
            var settings = ApplicationSettings.Default;
            autoSaveSeconds = settings.EnableAutoSave && HostScreen?.Router.GetCurrentViewModel() == this ? autoSaveSeconds + 1 : 0;
            if (autoSaveSeconds >= settings.AutoSaveIntervalSeconds)
            {
                autoSaveSeconds = 0;
                SaveAll();
            }
        }));
        SaveAs = ReactiveCommand.CreateFromTask(async () =>
        {
            var path = await ShowSaveFileDialog.Handle(ActiveDocument!.Path ?? ActiveDocument.Name + FileExtensions.Evvivio);
            if (!string.IsNullOrEmpty(path))
            {
                ActiveDocument.Save(path);
            }
        }, hasDocument);
        SaveOrDiscardChanges = ReactiveCommand.CreateFromTask(async () =>
        {
            if (!HasChanges)
            {
                return true;
            }

            var answer = await MessageInteractions.ConfirmSaveProjectChanges.Handle(Unit.Default);
            if (answer == true)
            {
                SaveAll();
            }

            return answer != null;
        });
        SaveOrDiscardChanges.ThrownExceptions.SelectMany(MessageInteractions.Error.Handle).Subscribe();
        CloseDocument = ReactiveCommand.CreateFromTask<ScriptDocumentViewModel, bool>(async document =>
        {
            if (document.IsChanged)
            {
                var answer = await MessageInteractions.ConfirmSaveProjectChanges.Handle(Unit.Default);
                if (answer == null)
                {
                    return false;
                }

                if (answer == true)
                {
                    document.Save();
                }
            }

            Documents.Remove(document);
            ActiveDocument = Documents.LastOrDefault();
            return true;
        });
    }

    public string UrlPathSegment => "project";

    public IScreen HostScreen { get; }

    /// <summary>The open project; a script opened on its own gets a new project in its folder.</summary>
    public ProjectTreeViewModel? ProjectTree { get => _projectTree; private set => this.RaiseAndSetIfChanged(ref _projectTree, value); }

    /// <summary>The project was opened without some of its packages: the view offers, once, to restore them.</summary>
    public Tools.DependencyManager.RestorePackageViewModel? RestorePackages { get; set; }

    public ObservableCollection<ScriptDocumentViewModel> Documents { get; } = new();

    public ScriptDocumentViewModel? ActiveDocument { get => _activeDocument; set => this.RaiseAndSetIfChanged(ref _activeDocument, value); }

    public bool HasChanges => Documents.Any(d => d.IsChanged) || ProjectTree?.IsChanged == true;

    // The panels, each shown in its dock tool by the view registered for its view model.
    public ProjectTreePanelViewModel ProjectTreePanel { get; }
    public object? ActivityPanel { get => _activityPanel; set => this.RaiseAndSetIfChanged(ref _activityPanel, value); }
    public object? StepPropertiesPanel { get => _stepPropertiesPanel; set => this.RaiseAndSetIfChanged(ref _stepPropertiesPanel, value); }
    public object? VariablesPanel { get => _variablesPanel; set => this.RaiseAndSetIfChanged(ref _variablesPanel, value); }
    public object? UserVariablesPanel { get => _userVariablesPanel; set => this.RaiseAndSetIfChanged(ref _userVariablesPanel, value); }
    public object? ParametersPanel { get => _parametersPanel; set => this.RaiseAndSetIfChanged(ref _parametersPanel, value); }
    public object? NamespacesPanel { get => _namespacesPanel; set => this.RaiseAndSetIfChanged(ref _namespacesPanel, value); }
    public object? ContextVariablesPanel { get => _contextVariablesPanel; set => this.RaiseAndSetIfChanged(ref _contextVariablesPanel, value); }
    public object? WatchPanel { get => _watchPanel; set => this.RaiseAndSetIfChanged(ref _watchPanel, value); }
    public object? LogPanel { get => _logPanel; set => this.RaiseAndSetIfChanged(ref _logPanel, value); }
    public object? BreakpointsPanel { get => _breakpointsPanel; set => this.RaiseAndSetIfChanged(ref _breakpointsPanel, value); }
    public object? SearchResultPanel { get => _searchResultPanel; set => this.RaiseAndSetIfChanged(ref _searchResultPanel, value); }
    public object? NotificationPanel { get => _notificationPanel; set => this.RaiseAndSetIfChanged(ref _notificationPanel, value); }

    /// <summary>The run and debug commands, on the active document's script.</summary>
    public ScriptRunViewModel Run { get; }

    public BreakpointsPanelViewModel Breakpoints { get; }

    /// <summary>Searches the open scripts' steps and parameters; the results fill the search panel.</summary>
    public ReactiveCommand<string, Unit> Search { get; }

    /// <summary>Shows a step: its script's document becomes the active one, with the step selected.</summary>
    public void NavigateToStep(Script script, AbstractStep step)
    {
        if (Documents.FirstOrDefault(d => d.Script == script) is { } document)
        {
            ActiveDocument = document;
            document.SelectedStep = step;
        }
    }

    /// <summary>Saves the open scripts that changed and the project file.</summary>
    public ReactiveCommand<Unit, Unit> Save { get; }

    /// <summary>Saves the active script under a path the view asks for.</summary>
    public ReactiveCommand<Unit, Unit> SaveAs { get; }

    /// <summary>True when the screen may close: nothing changed, or the changes were saved (yes) or dropped (no); false on cancel.</summary>
    public ReactiveCommand<Unit, bool> SaveOrDiscardChanges { get; }

    /// <summary>Closes a document, asking first when it changed; false when the close was cancelled.</summary>
    public ReactiveCommand<ScriptDocumentViewModel, bool> CloseDocument { get; }

    /// <summary>The view asks where to save (the input is the current path or name); null when cancelled.</summary>
    public Interaction<string, string?> ShowSaveFileDialog { get; } = new();

    /// <summary>
    /// Opens a project file (its main script too) or a script: the project file in the script's folder when there is
    /// one, else a new project of that folder holding the script as its main one.
    /// </summary>
    public void Open(string path)
    {
        path = System.IO.Path.GetFullPath(path);
        if (string.Equals(System.IO.Path.GetExtension(path), FileExtensions.Evdador, StringComparison.OrdinalIgnoreCase))
        {
            ProjectTree = new ProjectTreeViewModel(RobotizationProject.Load(path));
            if (ProjectTree.Project.MainScript is { } main)
            {
                OpenScript(ProjectTree.Project.GetFullPath(main));
            }

            return;
        }

        var projectFile = Directory.EnumerateFiles(System.IO.Path.GetDirectoryName(path)!, "*" + FileExtensions.Evdador).FirstOrDefault();
        ProjectTree = projectFile != null
            ? new ProjectTreeViewModel(RobotizationProject.Load(projectFile))
            : new ProjectTreeViewModel(RobotizationProject.CreateForScript(path), isNew: true);
        OpenScript(path);
    }

    /// <summary>Shows the script's document, opening it first when it isn't open.</summary>
    public ScriptDocumentViewModel OpenScript(string path)
    {
        path = System.IO.Path.GetFullPath(path);
        var document = Documents.FirstOrDefault(d => d.Path == path);
        if (document == null)
        {
            document = ScriptDocumentViewModel.Open(path, this);
            Documents.Add(document);
            if (ApplicationSettings.Default.EnableAutoProjectAnalysis)
            {
                Analyse(document.Script);
            }
        }

        ActiveDocument = document;
        return document;
    }

    /// <summary>
    /// Project analysis: the expressions of an opened script are compiled in the background, as the property editor
    /// checks them (the script's parameters and variables as the context); each one's errors are kept on its property
    /// and listed in the notifications, whose action shows the step.
    /// </summary>
    private void Analyse(Script script)
    {
        var context = new ExecutionManager().Context; // an empty context (only the engine constructs one)
        // Beside the script's parameters and variables, which the check declares, the variables that out-values create
        // for their children (a loop's index) are known to the expressions too.
        var steps = BreakpointsPanelViewModel.Descendants(script.RootStep).ToList();
        foreach (var value in steps.SelectMany(step => step.PropertyValues)
                     .Where(v => v.Property is { IsOut: true, OnlyForChild: true } && !string.IsNullOrWhiteSpace(v.Expression) && context[v.Expression.Trim()] is null))
        {
            context.Add(value.Expression!.Trim(), script.Name ?? "", DataElementType.Variable, value.Property.Type ?? typeof(object));
        }

        var expressions = steps
            .SelectMany(step => step.PropertyValues
                .Where(v => v.DataType == StepPropertyValueDataType.Expression && v.Property is { IsOut: false } && !string.IsNullOrWhiteSpace(v.Expression))
                .Select(value => (step, value, text: value.Expression!)))
            .ToList();
        Task.Run(() => expressions
                .Select(e => (e.step, e.value, errors: Editors.ExpressionPropertyEditorViewModel.Check(e.text, false, context, script)))
                .Where(e => e.errors.Count > 0)
                .ToList())
            .ContinueWith(found => Dispatcher.UIThread.Post(() =>
            {
                foreach (var (step, value, errors) in found.Result)
                {
                    value.Errors.Clear();
                    foreach (var error in errors)
                    {
                        value.Errors.Add(error);
                    }

                    _notifications.Notify(new StudioNotification(StudioNotificationType.Error, $"{step.Title}: {errors[0]}",
                        () => NavigateToStep(script, step)));
                }
            }), TaskContinuationOptions.OnlyOnRanToCompletion);
    }

    private void SaveAll()
    {
        foreach (var document in Documents.Where(d => d.IsChanged || !File.Exists(d.Path)))
        {
            document.Save();
        }

        if (ProjectTree?.IsChanged == true)
        {
            ProjectTree.Save();
        }
    }
}
