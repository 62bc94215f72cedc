using System.Reactive.Linq;
using ReactiveUI;
using Studio.Localization;
using Studio.Project;

namespace Studio.ViewModels.Creation;

/// <summary>New project: name, folder (the project folder is made inside it) and template.</summary>
public class NewProjectCreationTabViewModel : FileCreationTabViewModel
{
    private string _projectName = string.Empty;
    private string _directoryPath;
    private ProjectTemplateViewModel? _selectedProjectTemplate;

    public NewProjectCreationTabViewModel(FileCreationHostViewModel host)
        : base(host, UIElements.FileCreationWindow_NewProjectTab)
    {
        _directoryPath = host.Settings.ProjectDefaultDirectoryPath;
        ProjectTemplates = host.ProjectTemplateManager.GetTemplates().Select(t => new ProjectTemplateViewModel(t)).ToList();
        SelectedProjectTemplate = ProjectTemplates.FirstOrDefault();
        host.SelectDirectoryCommand.WhereNotNull().Subscribe(path => DirectoryPath = path);
        CanCreate = this.WhenAnyValue(x => x.ProjectName, x => x.DirectoryPath, x => x.SelectedProjectTemplate,
            (name, directory, template) => IsValidName(name) && !string.IsNullOrWhiteSpace(directory) && template is not null);
    }

    public string ProjectName { get => _projectName; set => this.RaiseAndSetIfChanged(ref _projectName, value); }

    public string DirectoryPath { get => _directoryPath; set => this.RaiseAndSetIfChanged(ref _directoryPath, value); }

    public IReadOnlyList<ProjectTemplateViewModel> ProjectTemplates { get; }

    public ProjectTemplateViewModel? SelectedProjectTemplate { get => _selectedProjectTemplate; set => this.RaiseAndSetIfChanged(ref _selectedProjectTemplate, value); }

    public override IObservable<bool> CanCreate { get; }

    public override string TargetPath => Path.Combine(DirectoryPath, ProjectName.Trim());

    public override Task<string> CreateAsync()
    {
        string name = ProjectName.Trim();
        var template = SelectedProjectTemplate!.Model;
        return Task.Run(() => HostViewModel.ProjectTemplateManager.CreateProject(template, Path.Combine(DirectoryPath, name), name));
    }
}

/// <summary>New script: name, folder, template, and whether it joins the open project.</summary>
public class NewScriptCreationTabViewModel : FileCreationTabViewModel
{
    public const string ScriptExtension = ".evvivio";

    private string _scriptName = string.Empty;
    private string _scriptDirectoryPath;
    private ScriptTemplate? _selectedScriptTemplate;
    private bool _addScriptToProject;

    public NewScriptCreationTabViewModel(FileCreationHostViewModel host)
        : base(host, UIElements.FileCreationWindow_NewScriptTab)
    {
        CanAddScriptToProject = host.ProjectDirectory is not null;
        _addScriptToProject = CanAddScriptToProject;
        _scriptDirectoryPath = host.ProjectDirectory ?? host.Settings.ScriptDefaultDirectoryPath;
        ScriptTemplates = host.ScriptTemplateManager.GetTemplates();
        SelectedScriptTemplate = ScriptTemplates.FirstOrDefault();
        host.SelectDirectoryCommand.WhereNotNull().Subscribe(path => ScriptDirectoryPath = path);
        this.WhenAnyValue(x => x.AddScriptToProject).Subscribe(add =>
        {
            host.IsDirectoryPathReadOnly = add;
            if (add)
            {
                ScriptDirectoryPath = host.ProjectDirectory!;
            }
        });
        CanCreate = this.WhenAnyValue(x => x.ScriptName, x => x.ScriptDirectoryPath, x => x.SelectedScriptTemplate,
            (name, directory, template) => IsValidName(name) && !string.IsNullOrWhiteSpace(directory) && template is not null);
    }

    public string ScriptName { get => _scriptName; set => this.RaiseAndSetIfChanged(ref _scriptName, value); }

    public string ScriptDirectoryPath { get => _scriptDirectoryPath; set => this.RaiseAndSetIfChanged(ref _scriptDirectoryPath, value); }

    public IReadOnlyList<ScriptTemplate> ScriptTemplates { get; }

    public ScriptTemplate? SelectedScriptTemplate { get => _selectedScriptTemplate; set => this.RaiseAndSetIfChanged(ref _selectedScriptTemplate, value); }

    /// <summary>A project is open on the project screen.</summary>
    public bool CanAddScriptToProject { get; }

    public bool AddScriptToProject { get => _addScriptToProject; set => this.RaiseAndSetIfChanged(ref _addScriptToProject, value); }

    public override IObservable<bool> CanCreate { get; }

    public override string TargetPath
    {
        get
        {
            string name = ScriptName.Trim();
            return Path.Combine(ScriptDirectoryPath, name.EndsWith(ScriptExtension, StringComparison.OrdinalIgnoreCase) ? name : name + ScriptExtension);
        }
    }

    public override Task<string> CreateAsync()
    {
        string path = TargetPath;
        var template = SelectedScriptTemplate!;
        HostViewModel.AddCreatedScriptToProject = CanAddScriptToProject && AddScriptToProject;
        return Task.Run(() =>
        {
            HostViewModel.ScriptTemplateManager.CreateScript(template, path);
            return path;
        });
    }
}
