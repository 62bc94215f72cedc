using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Project;
using Studio.Settings;

namespace Studio.ViewModels.Creation;

/// <summary>
/// The New-file wizard's window: the router (intro, then the project or the script page), the folder
/// picker the tabs share, and the file that was created.
/// </summary>
public class FileCreationHostViewModel : ReactiveObject, IScreen
{
    private bool _isDirectoryPathReadOnly;

    /// <param name="projectDirectory">The folder of the project open on the project screen, if any: a new script can join it.</param>
    public FileCreationHostViewModel(ScriptTemplateManager scriptTemplateManager, ProjectTemplateManager projectTemplateManager,
        ApplicationSettings settings, string? projectDirectory = null)
    {
        ScriptTemplateManager = scriptTemplateManager;
        ProjectTemplateManager = projectTemplateManager;
        Settings = settings;
        ProjectDirectory = projectDirectory;
        SelectDirectoryCommand = ReactiveCommand.CreateFromObservable(() => SelectDirectoryInteraction.Handle(Unit.Default),
            this.WhenAnyValue(x => x.IsDirectoryPathReadOnly, readOnly => !readOnly));
    }

    public RoutingState Router { get; } = new();

    public ScriptTemplateManager ScriptTemplateManager { get; }

    public ProjectTemplateManager ProjectTemplateManager { get; }

    public ApplicationSettings Settings { get; }

    public string? ProjectDirectory { get; }

    /// <summary>True while a new script is to join the open project: it goes into the project's folder.</summary>
    public bool IsDirectoryPathReadOnly { get => _isDirectoryPathReadOnly; set => this.RaiseAndSetIfChanged(ref _isDirectoryPathReadOnly, value); }

    /// <summary>The chosen folder (null when cancelled); each tab takes it.</summary>
    public ReactiveCommand<Unit, string?> SelectDirectoryCommand { get; }

    /// <summary>The window shows the folder picker; null when cancelled.</summary>
    public Interaction<Unit, string?> SelectDirectoryInteraction { get; } = new();

    /// <summary>The project file or script that was created, to be opened.</summary>
    public string? CreatedFilePath { get; internal set; }

    /// <summary>True when the created script is to join the open project.</summary>
    public bool AddCreatedScriptToProject { get; internal set; }

    public FileCreationHostViewModel StartAtIntro() => Start(new CreationIntroPageViewModel(this));

    public FileCreationHostViewModel StartAtProjectPage() => Start(new ProjectCreationPageViewModel(this));

    public FileCreationHostViewModel StartAtScriptPage() => Start(new ScriptCreationPageViewModel(this));

    private FileCreationHostViewModel Start(IRoutableViewModel page)
    {
        Router.Navigate.Execute(page).Subscribe();
        return this;
    }
}

/// <summary>The wizard's first page: a project or a script.</summary>
public class CreationIntroPageViewModel : ReactiveObject, IRoutableViewModel
{
    public CreationIntroPageViewModel(FileCreationHostViewModel host)
    {
        HostScreen = host;
        NavigateToProjectPageCommand = ReactiveCommand.CreateFromObservable(
            () => host.Router.Navigate.Execute(new ProjectCreationPageViewModel(host)).Select(_ => Unit.Default));
        NavigateToScriptPageCommand = ReactiveCommand.CreateFromObservable(
            () => host.Router.Navigate.Execute(new ScriptCreationPageViewModel(host)).Select(_ => Unit.Default));
    }

    public string UrlPathSegment => "new";

    public IScreen HostScreen { get; }

    public ReactiveCommand<Unit, Unit> NavigateToProjectPageCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateToScriptPageCommand { get; }
}

/// <summary>One project template in the New project tab's list.</summary>
public class ProjectTemplateViewModel : ReactiveObject
{
    public ProjectTemplateViewModel(ProjectTemplate model)
    {
        Model = model;
    }

    public ProjectTemplate Model { get; }
}
