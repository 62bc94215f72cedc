using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Interactions;
using Studio.MasterServer;

namespace Studio.ViewModels.Master.Projects.Setup;

/// <summary>Creates a Master project from a name and a description; it becomes the setup's project.</summary>
public class MasterProjectCreatingViewModel : ReactiveObject, IRoutableViewModel
{
    private string _name;
    private string _description;

    public MasterProjectCreatingViewModel(MasterProjectSetupViewModel host)
    {
        HostScreen = host;
        Create = ReactiveCommand.CreateFromTask(async token =>
        {
            host.Project = await host.Connection.Projects.CreateProjectAsync(Name.Trim(), Description, host.Type, token);
            return host.Project;
        }, this.WhenAnyValue(x => x.Name, name => !string.IsNullOrWhiteSpace(name)));
        Create.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectGetInfoError.Handle).Subscribe();
        GoBack = ReactiveCommand.CreateFromObservable(() => host.Router.NavigateBack.Execute().Select(_ => Unit.Default));
    }

    public string UrlPathSegment => "master-project-creating";

    public IScreen HostScreen { get; }

    public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }

    public string Description { get => _description; set => this.RaiseAndSetIfChanged(ref _description, value); }

    public ReactiveCommand<Unit, MasterProject> Create { get; }

    public ReactiveCommand<Unit, Unit> GoBack { get; }
}
