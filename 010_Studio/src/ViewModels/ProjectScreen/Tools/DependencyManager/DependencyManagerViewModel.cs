using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Interactions;
using Studio.MasterServer;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

/// <summary>A dependency stored on the Master (a Master project of type Dependency) and its versions.</summary>
public class DependencyManagerModel
{
    public DependencyManagerModel(MasterProject project, string projectDirectory)
    {
        Project = project;
        Versions = project.Versions.Select(v => v.Version).OrderByDescending(Version.Parse).ToList();
        IsCurrentProject = Directory.Exists(Path.Combine(projectDirectory, DependencyManagerViewModel.Folder, project.Name));
    }

    public MasterProject Project { get; }
    public string Name => Project.Name;
    public string Description => Project.Description;
    public string SmallDescription => Project.Description;
    public string Author => null;
    public string Company => null;
    public string CurrentVersion => Project.LatestVersion?.Version;
    public List<string> Versions { get; }
    /// <summary>Already downloaded into the project.</summary>
    public bool IsCurrentProject { get; }
    public object LoadedIcon => null;
}

/// <summary>
/// Lists the Master's dependencies; DownloadDependencyFromMaster unpacks the chosen version into the project's
/// Dependencies folder (after asking when it is there already).
/// </summary>
public class DependencyManagerViewModel : ReactiveObject
{
    public const string Folder = "Dependencies";
    private readonly UserConnection _connection;
    private string _projectDirectory;
    private DependencyManagerModel _selectedDependency;
    private string _selectedVersion;
    private string _statusText;

    public DependencyManagerViewModel(UserConnection connection, string projectDirectory)
    {
        _connection = connection;
        _projectDirectory = projectDirectory;
        UpdateDependencyListFromMaster = ReactiveCommand.CreateFromTask(async () =>
        {
            var selected = SelectedDependency?.Name;
            Dependencies.Clear();
            foreach (var project in await _connection.Projects.GetProjectsAsync(MasterProjectType.Dependency))
                Dependencies.Add(new DependencyManagerModel(project, _projectDirectory));
            if (Dependencies.FirstOrDefault(d => d.Name == selected) is { } reloaded)
                await RefreshSelectInteraction.Handle(reloaded);
        });
        UpdateDependencyListFromMaster.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectGetInfoError.Handle).Subscribe();
        DownloadDependencyFromMaster = ReactiveCommand.CreateFromTask(async () =>
        {
            var dependency = SelectedDependency;
            if (!dependency.Versions.Contains(SelectedVersion))
            {
                await ErrorMaterStorageInteraction.Handle(Unit.Default);
                return;
            }
            var target = Path.Combine(_projectDirectory, Folder, dependency.Name);
            if (Directory.Exists(target) && !await ErrorDuplicateInstallInteraction.Handle(Unit.Default))
                return;
            await _connection.Projects.DownloadAsync(dependency.Project.Id, SelectedVersion, target);
            await UpdateDependencyListFromMaster.Execute();
        }, this.WhenAnyValue(x => x.SelectedDependency, x => x.SelectedVersion, (d, v) => d != null && !string.IsNullOrEmpty(v)));
        DownloadDependencyFromMaster.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectGetInfoError.Handle).Subscribe();
    }

    /// <summary>The project tree hands in the project whose folder the dependencies go into.</summary>
    public void SetRobotizationProject(Studio.Project.RobotizationProject project) => _projectDirectory = project.Directory;

    public ObservableCollection<DependencyManagerModel> Dependencies { get; } = new();
    public DependencyManagerModel SelectedDependency { get => _selectedDependency; set => this.RaiseAndSetIfChanged(ref _selectedDependency, value); }
    public string SelectedVersion { get => _selectedVersion; set => this.RaiseAndSetIfChanged(ref _selectedVersion, value); }
    public string StatusText { get => _statusText; set => this.RaiseAndSetIfChanged(ref _statusText, value); }

    public ReactiveCommand<Unit, Unit> DownloadDependencyFromMaster { get; }
    public ReactiveCommand<Unit, Unit> UpdateDependencyListFromMaster { get; }

    public Interaction<Unit, Unit> UpdateSelectIndex { get; } = new();
    public Interaction<DependencyManagerModel, Unit> RefreshSelectInteraction { get; } = new();
    public Interaction<Unit, bool> ErrorDuplicateInstallInteraction { get; } = new();
    public Interaction<Unit, Unit> ErrorMaterStorageInteraction { get; } = new();
}
