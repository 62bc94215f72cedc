using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Interactions;
using Studio.Localization;
using Studio.MasterServer;

namespace Studio.ViewModels.Creation;

/// <summary>
/// One tab of a wizard page: what it creates and whether its fields allow it.
/// </summary>
public abstract class FileCreationTabViewModel : ReactiveObject
{
    protected FileCreationTabViewModel(FileCreationHostViewModel host, string header)
    {
        HostViewModel = host;
        Header = header;
    }

    public string Header { get; }

    public FileCreationHostViewModel HostViewModel { get; }

    /// <summary>True while the fields name something that can be created.</summary>
    public abstract IObservable<bool> CanCreate { get; }

    /// <summary>The project folder or the script file the tab creates.</summary>
    public abstract string TargetPath { get; }

    /// <summary>Creates the files and returns the one to open.</summary>
    public abstract Task<string> CreateAsync();

    /// <summary>A name is refused when empty or when it holds a character a file name can't.</summary>
    public static bool IsValidName(string? name) =>
        !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.Trim('.').Length > 0;
}

/// <summary>
/// A page of the wizard: its tabs, Create (runs the selected tab; emits the created file only when
/// something was created, which closes the window) and Cancel.
/// </summary>
public abstract class FileCreationPageViewModel : ReactiveObject, IRoutableViewModel
{
    private FileCreationTabViewModel? _selectedTab;

    protected FileCreationPageViewModel(FileCreationHostViewModel host, IReadOnlyList<FileCreationTabViewModel> tabs)
    {
        HostViewModel = host;
        Tabs = tabs;
        SelectedTab = tabs.FirstOrDefault();
        CreateCommand = ReactiveCommand.CreateFromObservable(
            () => Observable.FromAsync(CreateAsync).Where(path => path is not null).Select(path => path!),
            this.WhenAnyValue(x => x.SelectedTab).Select(tab => tab?.CanCreate ?? Observable.Return(false)).Switch());
        CancelCommand = ReactiveCommand.Create(() => { });
    }

    public abstract string UrlPathSegment { get; }

    public IScreen HostScreen => HostViewModel;

    public FileCreationHostViewModel HostViewModel { get; }

    public IReadOnlyList<FileCreationTabViewModel> Tabs { get; }

    public FileCreationTabViewModel? SelectedTab { get => _selectedTab; set => this.RaiseAndSetIfChanged(ref _selectedTab, value); }

    public ReactiveCommand<Unit, string> CreateCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>Asks about a target that exists; false leaves it alone.</summary>
    protected abstract Task<bool> ConfirmTargetAsync(string targetPath);

    private async Task<string?> CreateAsync()
    {
        var tab = SelectedTab!;
        if (!await ConfirmTargetAsync(tab.TargetPath))
        {
            return null;
        }

        try
        {
            string path = await tab.CreateAsync();
            HostViewModel.CreatedFilePath = path;
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            await MessageInteractions.Error.Handle(ex);
            return null;
        }
    }
}

/// <summary>The project page: a project folder from a template.</summary>
public class ProjectCreationPageViewModel : FileCreationPageViewModel
{
    public ProjectCreationPageViewModel(FileCreationHostViewModel host)
        : base(host, [new NewProjectCreationTabViewModel(host), new ImportProjectCreationTabViewModel(host, UserConnection.Instance),
            new ImportProjectTemplateCreationTabViewModel(host, UserConnection.Instance)])
    {
    }

    public override string UrlPathSegment => "project";

    /// <summary>Tells that the project folder exists already; the project is not created there.</summary>
    public Interaction<string, Unit> NotifyDirectoryExistsInteraction { get; } = new();

    protected override async Task<bool> ConfirmTargetAsync(string targetPath)
    {
        if (!Directory.Exists(targetPath))
        {
            return true;
        }

        await NotifyDirectoryExistsInteraction.Handle(targetPath);
        return false;
    }
}

/// <summary>The script page: a script file from a template, alone or in the open project.</summary>
public class ScriptCreationPageViewModel : FileCreationPageViewModel
{
    public ScriptCreationPageViewModel(FileCreationHostViewModel host)
        : base(host, [new NewScriptCreationTabViewModel(host), new ImportScriptTemplateCreationTabViewModel(host, UserConnection.Instance)])
    {
    }

    public override string UrlPathSegment => "script";

    /// <summary>Asks whether a script that exists is replaced.</summary>
    public Interaction<Unit, bool> ConfirmOverwriteInteraction { get; } = new();

    protected override async Task<bool> ConfirmTargetAsync(string targetPath) =>
        !File.Exists(targetPath) || await ConfirmOverwriteInteraction.Handle(Unit.Default);
}
