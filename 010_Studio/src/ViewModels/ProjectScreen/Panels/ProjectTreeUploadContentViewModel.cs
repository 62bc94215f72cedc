using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Settings;
using Studio.Interactions;
using Studio.MasterServer;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>Why the new version can't be uploaded.</summary>
public enum InvalidUploadReason
{
    MinimumVersion,
    LowerThanTargetVersion,
    InvalidVersionFormat
}

/// <summary>
/// Uploads the project folder to its linked Master project: GetProjectInfo reads the Master project and its latest
/// version, and the new version must be above it and not below the project's own version.
/// </summary>
public class ProjectTreeUploadContentViewModel : ReactiveObject, IRoutableViewModel
{
    private readonly UserConnection _connection;
    private readonly string _projectDirectory;
    private readonly Version _minimumVersion;
    private string _targetProjectId;
    private string _targetProjectName;
    private Version _targetProjectVersion;
    private string _newProjectVersionText;
    private string _newProjectDescriptionText;
    private bool _newProjectIsActual = true;
    private readonly ObservableAsPropertyHelper<InvalidUploadReason?> _invalidUploadReason;
    private ReactiveCommand<Unit, Unit> _cancelGetInfo;
    private ReactiveCommand<Unit, Unit> _cancelUpload;

    public ProjectTreeUploadContentViewModel(IScreen hostScreen, UserConnection connection, string projectDirectory, string masterProjectId, Version projectVersion)
    {
        HostScreen = hostScreen;
        _connection = connection;
        _projectDirectory = projectDirectory;
        _targetProjectId = masterProjectId;
        _minimumVersion = projectVersion;
        _newProjectVersionText = projectVersion?.ToString();

        CancelGetInfo = ReactiveCommand.Create(() => { });
        CancelUpload = ReactiveCommand.Create(() => { });
        GetProjectInfo = ReactiveCommand.CreateFromObservable(() => Observable
            .StartAsync(token => _connection.Projects.GetProjectAsync(TargetProjectId, token))
            .TakeUntil(CancelGetInfo)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Do(ShowTarget));
        GetProjectInfo.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectGetInfoError.Handle).Subscribe();

        _invalidUploadReason = this.WhenAnyValue(x => x.NewProjectVersionText, x => x.TargetProjectVersion, Check)
            .ToProperty(this, x => x.InvalidUploadReason);
        UploadProject = ReactiveCommand.CreateFromObservable(() => Observable
            .StartAsync(token => _connection.Projects.UploadAsync(TargetProjectId, _projectDirectory, Version.Parse(NewProjectVersionText),
                NewProjectDescriptionText, NewProjectIsActual, token, ApplicationSettings.Default.UploadMasterFormatArchive, TargetProjectName))
            .TakeUntil(CancelUpload)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Do(ShowTarget)
            .Select(_ => Unit.Default),
            this.WhenAnyValue(x => x.InvalidUploadReason, x => x.TargetProjectName, (reason, name) => reason == null && name != null));
        UploadProject.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectUploadError.Handle).Subscribe();
        GoBack = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute().Select(_ => Unit.Default));
    }

    public string UrlPathSegment => "project-upload";

    public IScreen HostScreen { get; }

    public string TargetProjectId { get => _targetProjectId; set => this.RaiseAndSetIfChanged(ref _targetProjectId, value); }
    public string TargetProjectName { get => _targetProjectName; set => this.RaiseAndSetIfChanged(ref _targetProjectName, value); }
    public Version TargetProjectVersion { get => _targetProjectVersion; set => this.RaiseAndSetIfChanged(ref _targetProjectVersion, value); }
    public string NewProjectVersionText { get => _newProjectVersionText; set => this.RaiseAndSetIfChanged(ref _newProjectVersionText, value); }
    public string NewProjectDescriptionText { get => _newProjectDescriptionText; set => this.RaiseAndSetIfChanged(ref _newProjectDescriptionText, value); }
    public bool NewProjectIsActual { get => _newProjectIsActual; set => this.RaiseAndSetIfChanged(ref _newProjectIsActual, value); }
    public InvalidUploadReason? InvalidUploadReason => _invalidUploadReason.Value;

    public ReactiveCommand<Unit, MasterProject> GetProjectInfo { get; }
    public ReactiveCommand<Unit, Unit> UploadProject { get; }
    public ReactiveCommand<Unit, Unit> CancelGetInfo { get => _cancelGetInfo; private set => this.RaiseAndSetIfChanged(ref _cancelGetInfo, value); }
    public ReactiveCommand<Unit, Unit> CancelUpload { get => _cancelUpload; private set => this.RaiseAndSetIfChanged(ref _cancelUpload, value); }
    public ReactiveCommand<Unit, Unit> GoBack { get; }

    private void ShowTarget(MasterProject project)
    {
        TargetProjectName = project.Name;
        TargetProjectVersion = project.LatestVersion is { } latest ? Version.Parse(latest.Version) : null;
    }

    private InvalidUploadReason? Check(string text, Version target)
    {
        if (!Version.TryParse(text, out var version))
            return Panels.InvalidUploadReason.InvalidVersionFormat;
        if (_minimumVersion != null && version < _minimumVersion)
            return Panels.InvalidUploadReason.MinimumVersion;
        if (target != null && version <= target)
            return Panels.InvalidUploadReason.LowerThanTargetVersion;
        return null;
    }
}
