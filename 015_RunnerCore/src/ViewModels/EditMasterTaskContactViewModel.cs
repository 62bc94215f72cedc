/*
 * Backs an edit dialog for a master task contact by copying the model's fields into reactive
 * properties, letting the view edit them, and writing them back only when Apply passes its checks.
 * An IContactService found through the Splat locator is optional; when it is present it supplies
 * the rollback state and the active flag and performs the rollback. The generated icon preview is
 * rebuilt from the letters and the background index unless a custom icon file path is set. The
 * view has to handle the CloseWindow and ShowFileDialog interactions, because Apply, Cancel and
 * icon selection all await them.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SixLabors.ImageSharp;
using Splat;
using Runner.Core.Arguments;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Core.Services;
using Runner.Core.Util;

namespace Runner.Core.ViewModels;

public partial class EditMasterTaskContactViewModel : ViewModelBase
{
    /// <summary>
    /// Apply copies the edits back into this model, and the background subscription can also fill
    /// in its missing IconLetters directly.
    /// </summary>
    private readonly MasterTaskContact _model;
    /// <summary>
    /// Names and project paths across the whole record, which can include this contact's own
    /// values, so the checks compare against the old values before treating a match as a clash.
    /// </summary>
    private readonly List<string> _contactNames;
    private readonly List<string> _projectPaths;
    /// <summary>
    /// Null when no service is registered; the rollback and active-contact properties then keep
    /// their defaults.
    /// </summary>
    private readonly IContactService? _contactService;
    private readonly int _displayPathLength = 50;
    /// <summary>
    /// Snapshots taken by GetModelData, so that Apply checks the name and path lists only when the
    /// user actually changed these values.
    /// </summary>
    public string DisplayNameOld;
    public string ProjectPathOld;

    public DialogResult DialogResult { get; set; } = DialogResult.None;

    public Interaction<Unit, Unit> CloseWindow { get; } = new();

    public Interaction<FileDialogArgs, string> ShowFileDialog { get; } = new();

    /// <summary>
    /// Creates EditMasterTaskContactViewModel.
    /// </summary>
    /// <param name="model">Task.</param>
    /// <param name="contactNames">List of contact names in record.</param>
    /// <param name="projectPaths">List of project file paths in record.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="model"/> is null.</exception>
    public EditMasterTaskContactViewModel(MasterTaskContact model, List<string> contactNames, List<string> projectPaths)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _contactNames = contactNames;
        _projectPaths = projectPaths;
        _contactService = Splat.Locator.Current.GetService<IContactService>();
        if (_contactService != null)
        {
            HasRollback = _contactService.HasRollback(model);
            RollbackVersion = _contactService.GetRollbackVersion(model);
            IsActiveContact = _contactService.VerifyContact(model);
        }

        // Runs before the subscriptions below, which matters because WhenAnyValue emits the
        // current value at once, so both handlers fire right away with the loaded data and can
        // replace the icon from GetIcon.
        GetModelData();

        ApplyChangesCommand = ReactiveCommand.CreateFromTask(ApplyChangesImpl);
        CancelChangesCommand = ReactiveCommand.CreateFromTask(CancelChangesImpl);
        ChangeIconPathCommand = ReactiveCommand.CreateFromTask(ChooseIconImpl);


        this.WhenAnyValue(x => x.DisplayIconLetters)
            .WhereNotNull()
            .Subscribe(x =>
            {
                // A chosen icon file takes precedence; letters and background only shape the
                // generated icon.
                if (string.IsNullOrEmpty(IconPath))
                {
                    TaskIcon = IconHelper.EditIconSymbols(_model.DisplayStyle, x);
                }
            });


        // IndexOf yields -1 when the colour is not found, and the filter keeps that out of the
        // Colors indexer.
        this.WhenAnyValue(x => x.DisplayIconBackgroundIndex)
            .Where(x => x > -1)
            .Subscribe(x =>
            {
                if (string.IsNullOrEmpty(IconPath))
                {
                    // Derives letters from the display name when the style has none, before the
                    // background is rendered onto them.
                    _model.DisplayStyle.IconLetters ??= IconHelper.GetIconSymbols(_model.DisplayStyle.DisplayName);
                    TaskIcon = IconHelper.EditIconBackground(_model.DisplayStyle, Colors[x]);
                }
            });
    }

    /// <summary>
    /// Also used by Cancel to throw away unsaved edits, since it overwrites every editable property
    /// from the model.
    /// </summary>
    public void GetModelData()
    {
        IconPath = _model.DisplayStyle.IconPath;
        ProjectPath = _model.ProjectFilename;
        ProjectPathOld = ProjectPath;

        DisplayName = _model.DisplayStyle.DisplayName;
        DisplayNameOld = DisplayName;
        DisplayIconLetters = _model.DisplayStyle.IconLetters;

        Description = _model.Description;
        LastRunDateTime = _model.LastLaunchDateTime;
        NextRunDateTime = _model.NextLaunchDateTime;
        StoredMasterConnectionName = _model.StoredMasterConnectionName;
        StoredMasterProjectName = _model.StoredMasterProjectName;
        StoredMasterProjectId = _model.StoredMasterProjectId;
        Version = _model.Version;
        DownloadDateTime = _model.DownloadDateTime;

        // A stored background outside the palette falls back to the first palette colour, which
        // gives index 0; an empty palette gives -1.
        if (Colors.Contains(Color.Parse(_model.DisplayStyle.IconBackground)))
        {
            DisplayIconBackgroundIndex = Colors.IndexOf(Color.Parse(_model.DisplayStyle.IconBackground));
        }
        else
        {
            DisplayIconBackgroundIndex = Colors.IndexOf(Colors.FirstOrDefault());
        }
        WriteRobotStepsToHistory = _model.WriteRobotStepsToHistory;

        TaskIcon = IconHelper.GetIcon(_model.DisplayStyle);
        DisplayIconPath = PathBuilder.BuildDisplayPath(_model.DisplayStyle.IconPath, _displayPathLength);
    }

    /// <summary>
    /// Clears HasRollback before the file check, so even a failed attempt hides the option. It
    /// returns false only when the service exists and the rollback file is missing, and returns
    /// true without doing anything when there is no service.
    /// </summary>
    public async Task<bool> RollbackProjectAsync()
    {
        if (_contactService != null)
        {
            HasRollback = false;
            if (!File.Exists(_model.RollbackProjectFilename))
            {
                return false;
            }

            Version = _model.RollbackProjectVersion;
            await _contactService.RollbackProjectAsync(_model);
        }

        return true;
    }

    public ITaskContact Contact => _model;
    public string IconPath { get; private set; }
    public string ProjectPath { get; private set; }
    [Reactive] public partial byte[] TaskIcon { get; set; }
    [Reactive] public partial string DisplayName { get; set; }
    [Reactive] public partial string Version { get; set; }
    [Reactive] public partial string StoredMasterConnectionName { get; set; }
    [Reactive] public partial string StoredMasterProjectId { get; set; }
    [Reactive] public partial string StoredMasterProjectName { get; set; }
    [Reactive] public partial DateTime DownloadDateTime { get; set; }
    [Reactive] public partial string DisplayIconPath { get; set; }
    [Reactive] public partial string DisplayIconLetters { get; set; }
    [Reactive] public partial int DisplayIconBackgroundIndex { get; set; }
    [Reactive] public partial bool WriteRobotStepsToHistory { get; set; }
    [Reactive] public partial string ErrorText { get; set; }
    [Reactive] public partial string Description { get; set; }
    [Reactive] public partial DateTime? LastRunDateTime { get; set; }
    [Reactive] public partial DateTime? NextRunDateTime { get; set; }
    [Reactive] public partial bool HasRollback { get; set; }
    [Reactive] public partial string RollbackVersion { get; set; }
    [Reactive] public partial bool IsActiveContact { get; set; }

    public ReactiveCommand<Unit, Unit> ApplyChangesCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelChangesCommand { get; }
    public ReactiveCommand<Unit, Unit> ChangeIconPathCommand { get; }

    /// <summary>
    /// Example: with names ["A","B"] and a stored name "A", a DisplayName of "B" is occupied, while
    /// "A" is not, because it is the contact's own name.
    /// </summary>
    public bool IsNameOccupied => _contactNames.Any(x => x == DisplayName) && !DisplayName.Equals(_model.DisplayStyle.DisplayName);

    /// <summary>
    /// Each access calls GetListOfColors; DisplayIconBackgroundIndex is an index into this list's
    /// order.
    /// </summary>
    private List<Color> Colors => IconHelper.GetListOfColors();

    private async Task ChooseIconImpl()
    {
        var args = new FileDialogArgs()
        {
            FileName = IconPath,
            FileType = DialogArgsFileType.Image,
        };
        var openFileDialogFilter = new OpenFileDialogFilter()
        {
            FilterName = "Images",
        };
        openFileDialogFilter.Extensions.AddRange(PathBuilder.ImageExtensions);
        args.Filters.Add(openFileDialogFilter);
        // The dialog's result always replaces IconPath, so an empty result clears the custom icon
        // and lets the letter and background handlers drive the preview again.
        IconPath = await ShowFileDialog.Handle(args);
        if (!string.IsNullOrWhiteSpace(IconPath))
        {
            TaskIcon = IconHelper.LoadIconFromFile(IconPath);
            DisplayIconPath = PathBuilder.BuildDisplayPath(IconPath, _displayPathLength);
        }
    }

    private async Task CancelChangesImpl()
    {
        // Restores the properties from the model before closing, so nothing edited reaches the
        // model.
        DialogResult = DialogResult.Canceled;
        GetModelData();
        await CloseWindow.Handle(Unit.Default);
    }

    private async Task ApplyChangesImpl()
    {
        // The checks run in order, and the first failure sets ErrorText and returns without
        // touching the model or closing the window.
        if (DisplayName != DisplayNameOld && IsNameOccupied)
        {
            ErrorText = Localization.Resources.EditContact_ApplyChanges_NameOccupied;
            return;
        }

        // Only an active contact has to keep a project path.
        if (IsActiveContact && string.IsNullOrEmpty(ProjectPath))
        {
            ErrorText = Localization.Resources.EditContact_ApplyChanges_EmptyProjectPath;
            return;
        }

        if (ProjectPath != ProjectPathOld && _projectPaths.Any(x => x == ProjectPath))
        {
            ErrorText = Localization.Resources.EditContact_ApplyChanges_PathOccupied;
            return;
        }

        DialogResult = DialogResult.Ok;
        _model.DisplayStyle.DisplayName = DisplayName;
        _model.DisplayStyle.IconPath = IconPath;
        // Renames the folder before a "Project" segment to match the new display name.
        _model.ProjectFilename =  ChangeProjectPath();
        _model.WriteRobotStepsToHistory = WriteRobotStepsToHistory;
        _model.DisplayStyle.IconLetters = DisplayIconLetters;
        // Stored as text; GetModelData parses it back and looks it up in the palette.
        _model.DisplayStyle.IconBackground = Colors[DisplayIconBackgroundIndex].ToString();
        _model.Description = Description;
        _model.LastLaunchDateTime = LastRunDateTime;
        _model.NextLaunchDateTime = NextRunDateTime;
        
        await CloseWindow.Handle(Unit.Default);
    }

    /// <summary>
    /// Rebuilds the path after swapping the folder that sits just before a "Project" segment for
    /// DisplayName. For example, "C:\Tasks\Old\Project\main.proj" with DisplayName "New" gives
    /// "C:\Tasks\New\Project\main.proj" (on Linux, "/tasks/Old/Project/main.proj" gives "/tasks/New/Project/main.proj":
    /// the path is split on the system's separator). A path with no "Project" segment comes back unchanged.
    /// </summary>
    private string ChangeProjectPath()
    {
        string[] folders = ProjectPath.Split(Path.DirectorySeparatorChar);
        StringBuilder sb = new StringBuilder();
        // The loop appends folders[i - 1] instead of folders[i], trailing by one, so that a
        // replacement made at index i - 1 when "Project" is met is in place before that folder is
        // written.
        for (int i = 0; i < folders.Length; i++)
        {
            if (folders[i].Equals("Project"))
            {
                // Example: with ["C:","Tasks","Old","Project","main.proj"] at i = 3, folders[2]
                // becomes "New", and the same iteration then appends "New" and a separator.
                folders[i - 1] = DisplayName;
            }

            if (i > 0)
            {
                sb.Append(folders[i - 1]).Append(Path.DirectorySeparatorChar);
            }
        }

        // The final segment, usually the file name, is added after the loop without a trailing
        // separator.
        sb.Append(folders.Last());

        return sb.ToString();
    }
}
