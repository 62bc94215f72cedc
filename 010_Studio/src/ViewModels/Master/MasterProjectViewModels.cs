using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Interactions;
using Studio.MasterServer;
using Studio.ViewModels.Master.Projects.Setup;

namespace Studio.ViewModels.Master;

/// <summary>
/// Links a project to a Master project: the router shows the selection of an existing one or the creation of a new
/// one; <see cref="Project"/> holds the one chosen when the window closes with true.
/// </summary>
public class MasterProjectSetupViewModel : ReactiveObject, IScreen
{
    private MasterProject _project;

    public MasterProjectSetupViewModel(UserConnection connection, MasterProjectType type = MasterProjectType.Project)
    {
        Connection = connection;
        Type = type;
        CreateProject = ReactiveCommand.CreateFromObservable(() => Router.Navigate.Execute(new MasterProjectCreatingViewModel(this)).Select(_ => Unit.Default));
        SelectProject = ReactiveCommand.CreateFromObservable(() => Router.Navigate.Execute(new MasterProjectSelectionViewModel(this)).Select(_ => Unit.Default));
    }

    public UserConnection Connection { get; }

    public MasterProjectType Type { get; }

    public RoutingState Router { get; } = new();

    public MasterProject Project { get => _project; set => this.RaiseAndSetIfChanged(ref _project, value); }

    public ReactiveCommand<Unit, Unit> CreateProject { get; }

    public ReactiveCommand<Unit, Unit> SelectProject { get; }
}

/// <summary>The Master's projects; Confirm takes the selected one.</summary>
public class MasterProjectSelectionViewModel : ReactiveObject, IRoutableViewModel
{
    private readonly MasterProjectSetupViewModel _host;
    private MasterProject _selectedProject;

    public MasterProjectSelectionViewModel(MasterProjectSetupViewModel host)
    {
        _host = host;
        HostScreen = host;
        LoadProjects = ReactiveCommand.CreateFromObservable(() => Observable
            .StartAsync(token => host.Connection.Projects.GetProjectsAsync(host.Type, token))
            .TakeUntil(CancelLoading));
        LoadProjects.Subscribe(projects =>
        {
            Projects.Clear();
            foreach (var project in projects)
                Projects.Add(project);
        });
        LoadProjects.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectGetInfoError.Handle).Subscribe();
        CancelLoading = ReactiveCommand.Create(() => { }, LoadProjects.IsExecuting);
        Confirm = ReactiveCommand.Create(() => { host.Project = SelectedProject; }, this.WhenAnyValue(x => x.SelectedProject).Select(p => p != null));
        GoBack = ReactiveCommand.CreateFromObservable(() => host.Router.NavigateBack.Execute().Select(_ => Unit.Default));
        LoadProjects.Execute().Subscribe(_ => { }, _ => { });
    }

    public string UrlPathSegment => "master-project-selection";

    public IScreen HostScreen { get; }

    public ObservableCollection<MasterProject> Projects { get; } = new();

    public MasterProject SelectedProject { get => _selectedProject; set => this.RaiseAndSetIfChanged(ref _selectedProject, value); }

    public ReactiveCommand<Unit, MasterProject[]> LoadProjects { get; }

    public ReactiveCommand<Unit, Unit> CancelLoading { get; }

    public ReactiveCommand<Unit, Unit> Confirm { get; }

    public ReactiveCommand<Unit, Unit> GoBack { get; }
}
