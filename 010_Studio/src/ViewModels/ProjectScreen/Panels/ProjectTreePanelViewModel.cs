using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using BR.Master.Enum;
using CodeContractor.FeatureManagement;
using Studio.Helpers;
using Studio.MasterServer;
using Studio.ViewModels.Master;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>The project tree panel: its router shows the files (main content) or the project's properties.</summary>
public class ProjectTreePanelViewModel : ReactiveObject, IScreen
{
    public ProjectTreePanelViewModel(ProjectScreenViewModel projectScreen)
    {
        MainContent = new ProjectTreeMainContentViewModel(this, projectScreen);
        Router.Navigate.Execute(MainContent).Subscribe();
    }

    public RoutingState Router { get; } = new();

    public ProjectTreeMainContentViewModel MainContent { get; }
}

/// <summary>
/// The project's files: filter, open, add, remove, rename, set the main script, and the project's properties.
/// Changes go to the project model; Save writes its file.
/// </summary>
public class ProjectTreeMainContentViewModel : ReactiveObject, IRoutableViewModel
{
    private readonly ProjectScreenViewModel _projectScreen;
    private string _filteredText = string.Empty;
    private object? _selectedItem;
    private bool _showExlamenationIcon;
    private string? _masterProjectId;

    public ProjectTreeMainContentViewModel(ProjectTreePanelViewModel panel, ProjectScreenViewModel projectScreen)
    {
        HostScreen = panel;
        _projectScreen = projectScreen;
        projectScreen.WhenAnyValue(x => x.ProjectTree).Subscribe(_ => this.RaisePropertyChanged(nameof(ProjectTree)));
        this.WhenAnyValue(x => x.FilteredText).Subscribe(text => ProjectTree?.ApplyFilter(text));

        var hasProject = projectScreen.WhenAnyValue(x => x.ProjectTree).Select(tree => tree != null);
        var selectedFile = this.WhenAnyValue(x => x.SelectedItem).Select(item => item is ProjectTreeFileViewModel);
        var selectedScript = this.WhenAnyValue(x => x.SelectedItem).Select(item => item is ProjectTreeFileViewModel { IsEvvivioScriptFile: true, IsMain: false });

        AddFiles = ReactiveCommand.CreateFromTask(AddFilesAsync, hasProject);
        OpenFile = ReactiveCommand.Create(() =>
        {
            if (SelectedItem is ProjectTreeFileViewModel { IsEvvivioScriptFile: true, IsNotExist: false } file)
            {
                _projectScreen.OpenScript(file.FullPath);
            }
        }, selectedFile);
        RemoveFile = ReactiveCommand.Create(() => Change(project =>
        {
            var file = (ProjectTreeFileViewModel)SelectedItem!;
            project.Files.Remove(file.RelativePath);
            if (file.IsMain)
            {
                project.MainScript = null;
            }
        }), selectedFile);
        RenameFile = ReactiveCommand.CreateFromTask(RenameFileAsync, selectedFile);
        SetAsMain = ReactiveCommand.Create(() => Change(project => project.MainScript = ((ProjectTreeFileViewModel)SelectedItem!).RelativePath), selectedScript);
        EditProjectProperties = ReactiveCommand.CreateFromObservable(
            () => panel.Router.Navigate.Execute(new ProjectTreePropertyContentViewModel(panel, this)).Select(_ => Unit.Default), hasProject);
        // The Master and NuGet commands show their windows through the view. Upload needs the Master's connection.
        UploadProjectToMaster = ReactiveCommand.CreateFromTask(() => UploadProjectToMasterAsync(panel), hasProject.CombineLatest(
            UserConnection.Instance.WhenAnyValue(x => x.Status), (project, status) => project && status == ConnectionStatus.Connected));
        CreateUserTemplate = ReactiveCommand.CreateFromTask(CreateUserTemplateAsync, hasProject);
        ShowNugetManagerWindow = ReactiveCommand.CreateFromObservable(() => ShowNugetManager.Handle(ProjectTree!), hasProject);
        ShowDependencyManagerWindow = ReactiveCommand.CreateFromObservable(() => ShowDependencyManager.Handle(ProjectTree!), hasProject);
    }

    public string UrlPathSegment => "files";

    public IScreen HostScreen { get; }

    public ProjectTreeViewModel? ProjectTree => _projectScreen.ProjectTree;

    /// <summary>The project's folder, where the file picker starts.</summary>
    public string? Catalog => ProjectTree?.Project.Directory;

    public string FilteredText { get => _filteredText; set => this.RaiseAndSetIfChanged(ref _filteredText, value); }

    public object? SelectedItem { get => _selectedItem; set => this.RaiseAndSetIfChanged(ref _selectedItem, value); }

    public bool ShowExlamenationIcon { get => _showExlamenationIcon; set => this.RaiseAndSetIfChanged(ref _showExlamenationIcon, value); }

    public ReactiveCommand<Unit, Unit> AddFiles { get; }
    public ReactiveCommand<Unit, Unit> OpenFile { get; }
    public ReactiveCommand<Unit, Unit> RemoveFile { get; }
    public ReactiveCommand<Unit, Unit> RenameFile { get; }
    public ReactiveCommand<Unit, Unit> SetAsMain { get; }
    public ReactiveCommand<Unit, Unit> EditProjectProperties { get; }
    public ReactiveCommand<Unit, Unit> UploadProjectToMaster { get; }
    public ReactiveCommand<Unit, Unit> CreateUserTemplate { get; }
    public ReactiveCommand<Unit, Unit> ShowNugetManagerWindow { get; }
    public ReactiveCommand<Unit, Unit> ShowDependencyManagerWindow { get; }

    /// <summary>The view asks for files to add; null when cancelled.</summary>
    public Interaction<Unit, IEnumerable<string>?> ShowOpenFileDialog { get; } = new();

    /// <summary>The view says that files outside the project's folder can't be added.</summary>
    public Interaction<Unit, Unit> FileNotInCurrentDirectoryError { get; } = new();

    /// <summary>Links the project to a Master project before its first upload.</summary>
    public Interaction<MasterProjectSetupViewModel, bool> ShowProjectSetupDialog { get; } = new();

    /// <summary>The view shows the template dialog of the view model; true when the template was saved.</summary>
    public Interaction<CreateUserTemplateViewModelBase, bool> ShowCreateUserTemplateDialog { get; } = new();

    public Interaction<ProjectTreeViewModel, Unit> ShowNugetManager { get; } = new();

    public Interaction<ProjectTreeViewModel, Unit> ShowDependencyManager { get; } = new();

    /// <summary>Save the open script's changes first? Yes true, no false, cancel null.</summary>
    public Interaction<Unit, bool?> ShowSaveChangeDialog { get; } = new();

    /// <summary>The project screen shows the rename window; true when renamed.</summary>
    public Interaction<RenameFileViewModel, bool> ShowRenameFileDialog { get; } = new();

    /// <summary>Applies a change to the project, marks it changed and rebuilds the tree.</summary>
    internal void Change(Action<Project.RobotizationProject> change)
    {
        change(ProjectTree!.Project);
        ProjectTree.IsChanged = true;
        ProjectTree.Rebuild(FilteredText);
        SelectedItem = null;
    }

    /// <summary>
    /// Links the project to a Master project (once a session), then shows the upload panel with the Master project's
    /// latest version.
    /// </summary>
    private async Task UploadProjectToMasterAsync(ProjectTreePanelViewModel panel)
    {
        if (_masterProjectId == null)
        {
            var setup = new MasterProjectSetupViewModel(UserConnection.Instance);
            if (!await ShowProjectSetupDialog.Handle(setup) || setup.Project == null)
            {
                return;
            }

            _masterProjectId = setup.Project.Id;
        }

        var project = ProjectTree!.Project;
        var upload = new ProjectTreeUploadContentViewModel(panel, UserConnection.Instance, project.Directory, _masterProjectId,
            System.Version.TryParse(project.Version, out var version) ? version : null);
        await panel.Router.Navigate.Execute(upload);
        await upload.GetProjectInfo.Execute();
    }

    /// <summary>
    /// Saves the open script (else the main one) or the project as a user template; the flag UserTemplateFix picks
    /// the newer dialog.
    /// </summary>
    private async Task CreateUserTemplateAsync()
    {
        var main = _projectScreen.HostScreen as MainViewModel;
        var scripts = main?._scriptTemplateManager ?? new Project.ScriptTemplateManager(new System.IO.Abstractions.FileSystem());
        var projects = main?._projectTemplateManager ?? new Project.ProjectTemplateManager();
        var project = ProjectTree!.Project;
        var script = _projectScreen.ActiveDocument?.Path ?? (project.MainScript is { } mainScript ? project.GetFullPath(mainScript) : null);
        await ShowCreateUserTemplateDialog.Handle(RpaFeatureManager.IsEnabled(Features.UserTemplateFix)
            ? new CreateUserTemplateViewModelNew(UserConnection.Instance, scripts, projects, script, project)
            : new CreateUserTemplateViewModel(UserConnection.Instance, scripts, projects, script, project));
    }

    private async Task AddFilesAsync()
    {
        var paths = await ShowOpenFileDialog.Handle(Unit.Default);
        if (paths == null)
        {
            return;
        }

        var project = ProjectTree!.Project;
        var relative = paths.Select(p => Path.GetRelativePath(project.Directory, Path.GetFullPath(p))).ToList();
        if (relative.Any(p => p.StartsWith("..") || Path.IsPathRooted(p)))
        {
            await FileNotInCurrentDirectoryError.Handle(Unit.Default);
            return;
        }

        Change(p => p.Files.AddRange(relative.Where(r => !p.Files.Contains(r)).Distinct()));
    }

    /// <summary>
    /// Renames the selected file on disk and in the project; an open script with changes is saved first (or its
    /// changes dropped) as the prompt answers, and its document follows the new path.
    /// </summary>
    private async Task RenameFileAsync()
    {
        var file = (ProjectTreeFileViewModel)SelectedItem!;
        var document = _projectScreen.Documents.FirstOrDefault(d => d.Path == file.FullPath);
        if (document is { IsChanged: true })
        {
            var answer = await ShowSaveChangeDialog.Handle(Unit.Default);
            if (answer == null)
            {
                return;
            }

            if (answer == true)
            {
                document.Save();
            }
        }

        var rename = new RenameFileViewModel(file.FullPath);
        if (!await ShowRenameFileDialog.Handle(rename))
        {
            return;
        }

        var newRelative = Path.Combine(Path.GetDirectoryName(file.RelativePath) ?? string.Empty, rename.NewFileName);
        Change(project =>
        {
            project.Files[project.Files.IndexOf(file.RelativePath)] = newRelative;
            if (project.MainScript == file.RelativePath)
            {
                project.MainScript = newRelative;
            }
        });
        if (document != null)
        {
            document.Script.Path = rename.NewPath;
            document.RaisePropertyChanged(nameof(ScriptDocumentViewModel.Title));
        }
    }
}

/// <summary>The project's properties: its folder and version are shown, its name can be changed.</summary>
public class ProjectTreePropertyContentViewModel : ReactiveObject, IRoutableViewModel
{
    private string _projectName;

    public ProjectTreePropertyContentViewModel(ProjectTreePanelViewModel panel, ProjectTreeMainContentViewModel mainContent)
    {
        HostScreen = panel;
        var project = mainContent.ProjectTree!.Project;
        _projectName = project.Name;
        ProjectDirectory = project.Directory;
        ProjectVersion = project.Version;
        Confirm = ReactiveCommand.CreateFromObservable(() =>
        {
            mainContent.Change(p => p.Name = ProjectName);
            return panel.Router.NavigateBack.Execute();
        }, this.WhenAnyValue(x => x.ProjectName).Select(name => !string.IsNullOrWhiteSpace(name)));
        Cancel = ReactiveCommand.CreateFromObservable(() => panel.Router.NavigateBack.Execute());
    }

    public string UrlPathSegment => "properties";

    public IScreen HostScreen { get; }

    public string ProjectDirectory { get; }

    public string ProjectVersion { get; }

    public string ProjectName { get => _projectName; set => this.RaiseAndSetIfChanged(ref _projectName, value); }

    public ReactiveCommand<Unit, IRoutableViewModel> Confirm { get; }

    public ReactiveCommand<Unit, IRoutableViewModel> Cancel { get; }
}
