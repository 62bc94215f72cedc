using System.Reactive;
using System.Reactive.Linq;
using BR.Master.Enum;
using BR.Master.Templates;
using Newtonsoft.Json;
using ReactiveUI;
using Studio.Helpers;
using Studio.Interactions;
using Studio.Localization;
using Studio.MasterServer;
using Studio.Project;
using VALVINOR.Enums;

namespace Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;

/// <summary>Where the first template dialog saves.</summary>
public enum SavePlaceUserTemplate
{
    Local,
    Master
}

/// <summary>Where the template dialog of the flag <c>UserTemplateFix</c> saves.</summary>
public enum SavePlaceUserTemplateNew
{
    Local,
    Master
}

public enum TemplateType
{
    Script,
    Project
}

/// <summary>
/// Saves the open script (with other files) or the project as a user template: locally, into the folder the
/// New-file wizard lists its templates from, or on the Master, as a new version of a script or project template
/// there (the wizard's Import tabs list it). A template of that name is replaced only when the user agrees.
/// </summary>
public abstract class CreateUserTemplateViewModelBase : ReactiveObject
{
    private readonly UserConnection _connection;
    private readonly ScriptTemplateManager _scriptTemplates;
    private readonly ProjectTemplateManager _projectTemplates;
    private string _name;
    private string _description;
    private string _version = "1.0";
    private bool _isNameCorrect = true;
    private bool _isActual = true;
    private bool _isFilesHaveErrors;
    private bool? _isAddScriptFile;
    private IEnumerable<string> _otherFilePaths;
    private IEnumerable<ITemplateInfo> _userScriptTemplateFromMaster;
    private IEnumerable<ITemplateInfo> _userProjectTemplateFromMaster;
    private ITemplateInfo _selectedTemplate;

    protected CreateUserTemplateViewModelBase(UserConnection connection, ScriptTemplateManager scriptTemplates, ProjectTemplateManager projectTemplates,
        string scriptFilePath, RobotizationProject project)
    {
        _connection = connection;
        _scriptTemplates = scriptTemplates;
        _projectTemplates = projectTemplates;
        ScriptFilePath = scriptFilePath;
        Project = project;
        StartExplorerPath = Path.GetDirectoryName(scriptFilePath) ?? project?.Directory;
        TextErrorInvalidChartsPath = string.Format(Messages.UserTemplate_Error_InvalidName, string.Join(" ", InvalidChartsPath.Where(c => !char.IsControl(c))));
        CancelCommand = ReactiveCommand.Create(() => { });
        SelectFilePathCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (await ShowDialogGetFilesInteraction.Handle(Unit.Default) is { } paths)
                OtherFilePaths = (OtherFilePaths ?? []).Where(p => !string.IsNullOrEmpty(p)).Concat(paths).Distinct().ToArray();
        });
        LoadTemplatesFromMaster = ReactiveCommand.CreateFromTask(async () =>
        {
            UserScriptTemplateFromMaster = await _connection.Projects.GetProjectsAsync(MasterProjectType.ScriptTemplate);
            UserProjectTemplateFromMaster = await _connection.Projects.GetProjectsAsync(MasterProjectType.ProjectTemplate);
        }, _connection.WhenAnyValue(x => x.Status, s => s == ConnectionStatus.Connected));
        LoadTemplatesFromMaster.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectGetInfoError.Handle).Subscribe();
    }

    public string ScriptFilePath { get; }
    public RobotizationProject Project { get; }
    public string StartExplorerPath { get; }
    public char[] InvalidChartsPath { get; } = Path.GetInvalidFileNameChars();
    public string TextErrorInvalidChartsPath { get; }

    public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }
    public string Description { get => _description; set => this.RaiseAndSetIfChanged(ref _description, value); }
    public string Version { get => _version; set => this.RaiseAndSetIfChanged(ref _version, value); }
    public bool IsVersionCorrect => System.Version.TryParse(Version, out _);
    /// <summary>The view sets it: the name holds none of <see cref="InvalidChartsPath"/>.</summary>
    public bool IsNameCorrect { get => _isNameCorrect; set => this.RaiseAndSetIfChanged(ref _isNameCorrect, value); }
    public bool IsActual { get => _isActual; set => this.RaiseAndSetIfChanged(ref _isActual, value); }
    /// <summary>The view sets it: one of the other files is missing.</summary>
    public bool IsFilesHaveErrors { get => _isFilesHaveErrors; set => this.RaiseAndSetIfChanged(ref _isFilesHaveErrors, value); }
    /// <summary>The view sets it: the script itself is among the other files.</summary>
    public bool? IsAddScriptFile { get => _isAddScriptFile; set => this.RaiseAndSetIfChanged(ref _isAddScriptFile, value); }
    public IEnumerable<string> OtherFilePaths { get => _otherFilePaths; set => this.RaiseAndSetIfChanged(ref _otherFilePaths, value); }
    public IEnumerable<ITemplateInfo> UserScriptTemplateFromMaster { get => _userScriptTemplateFromMaster; set => this.RaiseAndSetIfChanged(ref _userScriptTemplateFromMaster, value); }
    public IEnumerable<ITemplateInfo> UserProjectTemplateFromMaster { get => _userProjectTemplateFromMaster; set => this.RaiseAndSetIfChanged(ref _userProjectTemplateFromMaster, value); }
    public ITemplateInfo SelectedTemplate { get => _selectedTemplate; set => this.RaiseAndSetIfChanged(ref _selectedTemplate, value); }

    /// <summary>True when the template is saved and the window may close.</summary>
    public ReactiveCommand<Unit, bool> ApplyCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> SelectFilePathCommand { get; }
    public ReactiveCommand<Unit, Unit> LoadTemplatesFromMaster { get; }

    /// <summary>The view asks for other files; null when cancelled.</summary>
    public Interaction<Unit, IEnumerable<string>> ShowDialogGetFilesInteraction { get; } = new();
    /// <summary>A template of that name exists: true replaces it (on the Master: adds the version).</summary>
    public Interaction<Unit, bool> ConfirmOverwriteInteraction { get; } = new();

    protected abstract bool IsScript { get; }
    protected abstract bool SaveToMaster { get; }

    /// <summary>Made by the derived class once its own properties are set, as Apply's check reads them.</summary>
    protected void CreateApplyCommand(IObservable<Unit> placeOrTypeChanged)
    {
        var canApply = this.WhenAnyValue(x => x.Name, x => x.Version, x => x.IsNameCorrect, x => x.IsFilesHaveErrors, x => x.IsAddScriptFile,
                (name, version, nameCorrect, filesHaveErrors, scriptAdded) => (name, version, nameCorrect, filesHaveErrors, scriptAdded))
            .CombineLatest(placeOrTypeChanged, _connection.WhenAnyValue(x => x.Status), (x, changed, status) =>
                !string.IsNullOrWhiteSpace(x.name) && x.nameCorrect && x.name.IndexOfAny(InvalidChartsPath) < 0 && !x.filesHaveErrors && x.scriptAdded != true
                && (IsScript ? ScriptFilePath != null : Project != null)
                && (!SaveToMaster || status == ConnectionStatus.Connected && System.Version.TryParse(x.version, out _)));
        ApplyCommand = ReactiveCommand.CreateFromTask(ApplyAsync, canApply);
        ApplyCommand.ThrownExceptions.SelectMany(MessageInteractions.MasterProjectUploadError.Handle).Subscribe();
        this.WhenAnyValue(x => x.Version).Subscribe(_ => this.RaisePropertyChanged(nameof(IsVersionCorrect)));
    }

    private async Task<bool> ApplyAsync()
    {
        string name = Name.Trim();
        if (SaveToMaster)
        {
            var type = IsScript ? MasterProjectType.ScriptTemplate : MasterProjectType.ProjectTemplate;
            var existing = (await _connection.Projects.GetProjectsAsync(type)).FirstOrDefault(t => t.Name == name);
            if (existing != null && !await ConfirmOverwriteInteraction.Handle(Unit.Default))
                return false;
            var staging = Directory.CreateTempSubdirectory("user-template-").FullName;
            try
            {
                CopyFiles(staging);
                var template = existing ?? await _connection.Projects.CreateProjectAsync(name, Description, type);
                await _connection.Projects.UploadAsync(template.Id, staging, System.Version.Parse(Version), Description, IsActual);
            }
            finally
            {
                Directory.Delete(staging, true);
            }

            return true;
        }

        var directory = Path.Combine(IsScript ? _scriptTemplates.TemplatesDirectory : _projectTemplates.TemplatesDirectory, name);
        if (Directory.Exists(directory))
        {
            if (!await ConfirmOverwriteInteraction.Handle(Unit.Default))
                return false;
            Directory.Delete(directory, true);
        }

        CopyFiles(directory);
        File.WriteAllText(Path.Combine(directory, TemplateInfo.FileName), JsonConvert.SerializeObject(new { Name = name, Description }));
        return true;
    }

    /// <summary>A script template: the script and the other files; a project template: the project file and its files.</summary>
    private void CopyFiles(string directory)
    {
        var files = IsScript
            ? new[] { ScriptFilePath }.Concat(OtherFilePaths ?? []).Where(p => !string.IsNullOrEmpty(p)).Select(p => (p, Path.GetFileName(p)))
            : Project.Files.Select(f => (Project.GetFullPath(f), f)).Append((Project.FilePath, Path.GetFileName(Project.FilePath))).Where(x => File.Exists(x.Item1));
        foreach (var (source, relative) in files)
        {
            var target = Path.Combine(directory, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(source, target, true);
        }
    }
}

/// <summary>The first template dialog: a script or (with a project) a project template; the Master's templates load on demand.</summary>
public class CreateUserTemplateViewModel : CreateUserTemplateViewModelBase
{
    private bool _isScriptTemplate = true;
    private SavePlaceUserTemplate _placeToSave;

    public CreateUserTemplateViewModel(UserConnection connection, ScriptTemplateManager scriptTemplates, ProjectTemplateManager projectTemplates,
        string scriptFilePath, RobotizationProject project)
        : base(connection, scriptTemplates, projectTemplates, scriptFilePath, project)
    {
        CreateApplyCommand(this.WhenAnyValue(x => x.IsScriptTemplate, x => x.PlaceToSave, (_, _) => Unit.Default));
    }

    public bool HaveProject => Project != null;
    public bool IsScriptTemplate { get => _isScriptTemplate; set => this.RaiseAndSetIfChanged(ref _isScriptTemplate, value); }
    public SavePlaceUserTemplate PlaceToSave { get => _placeToSave; set => this.RaiseAndSetIfChanged(ref _placeToSave, value); }
    public IEnumerable<string> SavePlaceSource { get; } = EnumHelper.GetDisplayValues(typeof(SavePlaceUserTemplate));

    protected override bool IsScript => IsScriptTemplate || !HaveProject;
    protected override bool SaveToMaster => PlaceToSave == SavePlaceUserTemplate.Master;
}

/// <summary>The template dialog of the flag <c>UserTemplateFix</c>: the type is chosen from a list; the Master's templates load at once.</summary>
public class CreateUserTemplateViewModelNew : CreateUserTemplateViewModelBase
{
    private TemplateType _selectedTemplateType;
    private SavePlaceUserTemplateNew _placeToSave;

    public CreateUserTemplateViewModelNew(UserConnection connection, ScriptTemplateManager scriptTemplates, ProjectTemplateManager projectTemplates,
        string scriptFilePath, RobotizationProject project)
        : base(connection, scriptTemplates, projectTemplates, scriptFilePath, project)
    {
        CreateApplyCommand(this.WhenAnyValue(x => x.SelectedTemplateType, x => x.PlaceToSave, (_, _) => Unit.Default));
        if (IsConnected)
            LoadTemplatesFromMaster.Execute().Subscribe(_ => { }, _ => { });
    }

    public static bool IsConnected => UserConnection.Instance.Status == ConnectionStatus.Connected;

    public TemplateType SelectedTemplateType { get => _selectedTemplateType; set => this.RaiseAndSetIfChanged(ref _selectedTemplateType, value); }
    public IEnumerable<string> TemplateTypes { get; } = EnumHelper.GetDisplayValues(typeof(TemplateType));
    public SavePlaceUserTemplateNew PlaceToSave { get => _placeToSave; set => this.RaiseAndSetIfChanged(ref _placeToSave, value); }
    public IEnumerable<string> SavePlaceSource { get; } = EnumHelper.GetDisplayValues(typeof(SavePlaceUserTemplateNew));

    protected override bool IsScript => SelectedTemplateType == TemplateType.Script;
    protected override bool SaveToMaster => PlaceToSave == SavePlaceUserTemplateNew.Master;
}
