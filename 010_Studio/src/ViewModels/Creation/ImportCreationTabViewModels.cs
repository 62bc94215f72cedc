using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using BR.Master.Enum;
using ReactiveUI;
using Studio.Interactions;
using Studio.Localization;
using Studio.MasterServer;

namespace Studio.ViewModels.Creation;

/// <summary>A Master project or template in an import list, with the version chosen to import.</summary>
public class MasterProjectItemViewModel : ReactiveObject
{
    private MasterProjectVersion _selectedVersion;

    public MasterProjectItemViewModel(MasterProject project)
    {
        Project = project;
        ProjectVersions = project.Versions.OrderByDescending(v => Version.Parse(v.Version)).ToArray();
        _selectedVersion = ProjectVersions.FirstOrDefault(v => v.IsActual) ?? ProjectVersions.FirstOrDefault();
    }

    public MasterProject Project { get; }
    public string Name => Project.Name;
    public string Description => Project.Description;
    public MasterProjectVersion[] ProjectVersions { get; }
    public MasterProjectVersion[] TemplateVersions => ProjectVersions;
    public MasterProjectVersion SelectedVersion { get => _selectedVersion; set => this.RaiseAndSetIfChanged(ref _selectedVersion, value); }
}

/// <summary>
/// An import tab of the new-file wizard: the Master's projects of one kind, filtered by name; ImportAsync downloads
/// the selected one's chosen version into the folder. Create imports it into a new folder named after it.
/// </summary>
public abstract class ImportCreationTabViewModel : FileCreationTabViewModel
{
    private readonly UserConnection _connection;
    private readonly MasterProjectType _type;
    private readonly ObservableCollection<MasterProjectItemViewModel> _all = new();
    private string _nameFilter;
    private MasterProjectItemViewModel _selectedProject;
    private string _directoryPath;
    private readonly ObservableAsPropertyHelper<bool> _isConnectedToMaster;

    protected ImportCreationTabViewModel(FileCreationHostViewModel host, string header, UserConnection connection, MasterProjectType type)
        : base(host, header)
    {
        _connection = connection;
        _directoryPath = host.Settings.ProjectDefaultDirectoryPath;
        host.SelectDirectoryCommand.WhereNotNull().Subscribe(path => DirectoryPath = path);
        _type = type;
        _isConnectedToMaster = connection.WhenAnyValue(x => x.Status, s => s == ConnectionStatus.Connected)
            .ToProperty(this, x => x.IsConnectedToMaster);
        ReloadCommand = ReactiveCommand.CreateFromTask(async token =>
        {
            var projects = await _connection.Projects.GetProjectsAsync(_type, token);
            _all.Clear();
            foreach (var project in projects.Where(p => p.Versions.Length > 0))
                _all.Add(new MasterProjectItemViewModel(project));
            Filter();
        }, this.WhenAnyValue(x => x.IsConnectedToMaster));
        ReloadCommand.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectGetInfoError.Handle).Subscribe();
        this.WhenAnyValue(x => x.NameFilter).Subscribe(_ => Filter());
        this.WhenAnyValue(x => x.IsConnectedToMaster).Where(connected => connected).Select(_ => Unit.Default).InvokeCommand(ReloadCommand);
    }

    public bool IsConnectedToMaster => _isConnectedToMaster.Value;

    public string NameFilter { get => _nameFilter; set => this.RaiseAndSetIfChanged(ref _nameFilter, value); }

    public ObservableCollection<MasterProjectItemViewModel> Projects { get; } = new();

    public MasterProjectItemViewModel SelectedProject { get => _selectedProject; set => this.RaiseAndSetIfChanged(ref _selectedProject, value); }

    public string DirectoryPath { get => _directoryPath; set => this.RaiseAndSetIfChanged(ref _directoryPath, value); }

    public ReactiveCommand<Unit, Unit> ReloadCommand { get; }

    public override IObservable<bool> CanCreate => this.WhenAnyValue(x => x.SelectedProject, x => x.DirectoryPath, x => x.IsConnectedToMaster,
        (project, directory, connected) => project != null && !string.IsNullOrWhiteSpace(directory) && connected);

    public override string TargetPath => Path.Combine(DirectoryPath, SelectedProject.Name);

    /// <summary>Imports into the new folder and gives its project file, else a script of it (the folder when it holds neither).</summary>
    public override async Task<string> CreateAsync()
    {
        string directory = await ImportAsync(TargetPath);
        return Directory.EnumerateFiles(directory, "*" + Helpers.FileExtensions.Evdador).FirstOrDefault()
            ?? Directory.EnumerateFiles(directory, "*" + Helpers.FileExtensions.Evvivio).Order().FirstOrDefault() ?? directory;
    }

    /// <summary>Downloads the selected version into the folder; gives the folder.</summary>
    public async Task<string> ImportAsync(string directory, CancellationToken cancellationToken = default)
    {
        await _connection.Projects.DownloadAsync(SelectedProject.Project.Id, SelectedProject.SelectedVersion.Version, directory, cancellationToken);
        return directory;
    }

    private void Filter()
    {
        Projects.Clear();
        foreach (var item in _all.Where(p => string.IsNullOrEmpty(NameFilter) || p.Name.Contains(NameFilter, StringComparison.OrdinalIgnoreCase)))
            Projects.Add(item);
    }
}

public class ImportProjectCreationTabViewModel(FileCreationHostViewModel host, UserConnection connection)
    : ImportCreationTabViewModel(host, UIElements.FileCreationWindow_ImportProjectTab, connection, MasterProjectType.Project)
{
}

public class ImportProjectTemplateCreationTabViewModel(FileCreationHostViewModel host, UserConnection connection)
    : ImportCreationTabViewModel(host, UIElements.FileCreationWindow_ImportProjectTemplateTab, connection, MasterProjectType.ProjectTemplate)
{
}

/// <summary>The script-template tab: the template's script becomes the named script, its other files go beside it.</summary>
public class ImportScriptTemplateCreationTabViewModel : ImportCreationTabViewModel
{
    private string _scriptName;

    public ImportScriptTemplateCreationTabViewModel(FileCreationHostViewModel host, UserConnection connection)
        : base(host, UIElements.FileCreationWindow_ImportScriptTemplateTab, connection, MasterProjectType.ScriptTemplate)
    {
        ScriptDirectoryPath = host.ProjectDirectory ?? host.Settings.ScriptDefaultDirectoryPath;
    }

    public override IObservable<bool> CanCreate => base.CanCreate.CombineLatest(this.WhenAnyValue(x => x.ScriptName), (can, name) => can && IsValidName(name));

    public override string TargetPath
    {
        get
        {
            string name = ScriptName.Trim();
            return Path.Combine(ScriptDirectoryPath, name.EndsWith(NewScriptCreationTabViewModel.ScriptExtension, StringComparison.OrdinalIgnoreCase) ? name : name + NewScriptCreationTabViewModel.ScriptExtension);
        }
    }

    public override async Task<string> CreateAsync()
    {
        string path = TargetPath;
        string files = await ImportAsync(Directory.CreateTempSubdirectory("script-template-").FullName);
        foreach (var file in Directory.EnumerateFiles(files, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(files, file);
            string target = Path.GetExtension(file) == NewScriptCreationTabViewModel.ScriptExtension ? path : Path.Combine(ScriptDirectoryPath, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, true);
        }

        Directory.Delete(files, true);
        return path;
    }

    public ObservableCollection<MasterProjectItemViewModel> Templates => Projects;
    public MasterProjectItemViewModel SelectedScriptTemplate { get => SelectedProject; set => SelectedProject = value; }
    public string ScriptDirectoryPath { get => DirectoryPath; set => DirectoryPath = value; }
    public string ScriptName { get => _scriptName; set => this.RaiseAndSetIfChanged(ref _scriptName, value); }
}
