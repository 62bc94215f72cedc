using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using QLicense;
using ReactiveUI;
using Studio.Interactions;
using Studio.Localization;
using Studio.Settings;
using Studio.ViewModels.Creation;
using Studio.ViewModels.ProjectScreen;

namespace Studio.ViewModels.WelcomeScreen;

/// <summary>
/// How the recent files are ordered; the sort box shows each one's display name.
/// </summary>
public enum RecentFilesSortType
{
    [Display(Name = nameof(UIElements.WelcomeScreen_SortType_LastOpened), ResourceType = typeof(UIElements))]
    LastOpened,
    [Display(Name = nameof(UIElements.WelcomeScreen_SortType_Name), ResourceType = typeof(UIElements))]
    Name,
    [Display(Name = nameof(UIElements.WelcomeScreen_SortType_Folder), ResourceType = typeof(UIElements))]
    Folder
}

/// <summary>
/// The Welcome screen: recent files (searched and sorted), the version, the licence and the start commands.
/// </summary>
public class WelcomeScreenViewModel : ReactiveObject, IRoutableViewModel, IActivatableViewModel
{
    private readonly MainViewModel _main;
    private readonly ApplicationSettings _settings;
    private string _searchQuery = string.Empty;
    private RecentFilesSortType _selectedSortType = RecentFilesSortType.LastOpened;
    private string _productVersion;
    private LicenseInfo _licenseInfo;

    public WelcomeScreenViewModel(MainViewModel main, ApplicationSettings settings)
    {
        _main = main;
        _settings = settings;
        LicenseInfo = Validate.ValidateLicenseByPath(null);

        this.WhenAnyValue(x => x.SearchQuery, x => x.SelectedSortType)
            .Subscribe(_ => RefreshStoryItems());

        OpenFile = ReactiveCommand.CreateFromTask(async () =>
        {
            await ShowAsync();
            var path = await ShowSingleFileSelectionDialogInteraction.Handle(Unit.Default);
            if (!string.IsNullOrEmpty(path))
            {
                await Open(path);
            }
        });
        CreateNew = ReactiveCommand.CreateFromTask(() => CreateFileAsync(host => host.StartAtIntro()));
        CreateNewScriptCommand = ReactiveCommand.CreateFromTask(() => CreateFileAsync(host => host.StartAtScriptPage()));
        CreateNewProjectCommand = ReactiveCommand.CreateFromTask(() => CreateFileAsync(host => host.StartAtProjectPage()));
        ShowAboutProductViewCommand = ReactiveCommand.CreateFromObservable(() => main.OpenAboutWindow.Execute());
        ConnectToMasterCommand = ReactiveCommand.CreateFromObservable(() => main.ConnectToMaster.Execute());
        OpenSettingsCommand = ReactiveCommand.CreateFromObservable(() => main.OpenSettingsScreen.Execute());
        OpenHotkeyCommand = ReactiveCommand.CreateFromObservable(() => main.OpenHotkeyWindow.Execute());
        ReturnToPreviousScreen = ReactiveCommand.CreateFromObservable(
            () => main.Router.NavigateBack.Execute().Select(_ => Unit.Default),
            main.Router.NavigationChanged.Select(_ => main.Router.NavigationStack.Count > 1).StartWith(false));
        AddLicenseCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            await DialogInteractions.ShowActivationDialog.Handle(new ActivationViewModel());
            LicenseInfo = Validate.ValidateLicenseByPath(null);
        }, this.WhenAnyValue(x => x.CanAddLicense));
        IsLoadingProjectScreen = Observable.Return(false);
    }

    public string UrlPathSegment => "welcome";

    public ViewModelActivator Activator { get; } = new();

    public IScreen HostScreen => _main;

    public string SearchQuery { get => _searchQuery; set => this.RaiseAndSetIfChanged(ref _searchQuery, value); }

    public IReadOnlyList<RecentFilesSortType> SortTypes { get; } = Enum.GetValues<RecentFilesSortType>();

    public RecentFilesSortType SelectedSortType { get => _selectedSortType; set => this.RaiseAndSetIfChanged(ref _selectedSortType, value); }

    /// <summary>The recent files that match <see cref="SearchQuery"/>, in the selected order.</summary>
    public ObservableCollection<RecentFileViewModel> StoryItems { get; } = new();

    /// <summary>Set by the view.</summary>
    public string ProductVersion { get => _productVersion; set => this.RaiseAndSetIfChanged(ref _productVersion, value); }

    public LicenseInfo LicenseInfo
    {
        get => _licenseInfo;
        private set
        {
            this.RaiseAndSetIfChanged(ref _licenseInfo, value);
            this.RaisePropertyChanged(nameof(CanAddLicense));
        }
    }

    /// <summary>Without a valid licence the screen offers to add one.</summary>
    public bool CanAddLicense => LicenseInfo.Status != LicenseStatus.Verified;

    public IObservable<bool> IsLoadingProjectScreen { get; }

    public ReactiveCommand<Unit, Unit> OpenFile { get; }
    public ReactiveCommand<Unit, Unit> CreateNew { get; }
    public ReactiveCommand<Unit, Unit> CreateNewScriptCommand { get; }
    public ReactiveCommand<Unit, Unit> CreateNewProjectCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowAboutProductViewCommand { get; }
    public ReactiveCommand<Unit, Unit> ConnectToMasterCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenSettingsCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenHotkeyCommand { get; }
    public ReactiveCommand<Unit, Unit> ReturnToPreviousScreen { get; }
    public ReactiveCommand<Unit, Unit> AddLicenseCommand { get; }

    /// <summary>The view asks for one file; null when cancelled.</summary>
    public Interaction<Unit, string?> ShowSingleFileSelectionDialogInteraction { get; } = new();

    /// <summary>The view shows the New-file wizard; true when a file was created.</summary>
    public Interaction<FileCreationHostViewModel, bool> ShowFileCreationDialogInteraction { get; } = new();

    /// <summary>
    /// Runs the wizard from the given page (on this screen, which the wizard is shown over) and opens the file it
    /// created. A script may join the project open on the project screen, which then shows it.
    /// </summary>
    private async Task CreateFileAsync(Func<FileCreationHostViewModel, FileCreationHostViewModel> start)
    {
        var projectScreen = _main.Router.NavigationStack.OfType<ProjectScreenViewModel>().LastOrDefault();
        await ShowAsync();
        var host = start(new FileCreationHostViewModel(_main._scriptTemplateManager, _main._projectTemplateManager, _settings,
            projectScreen?.ProjectTree?.Project.Directory));
        if (!await ShowFileCreationDialogInteraction.Handle(host) || host.CreatedFilePath is not { } path)
        {
            return;
        }

        if (host.AddCreatedScriptToProject && projectScreen?.ProjectTree is { } tree)
        {
            string file = System.IO.Path.GetRelativePath(tree.Project.Directory, path);
            if (!tree.Project.Files.Contains(file))
            {
                tree.Project.Files.Add(file);
                tree.IsChanged = true;
                tree.Rebuild();
            }

            while (_main.Router.GetCurrentViewModel() != projectScreen)
            {
                await _main.Router.NavigateBack.Execute();
            }

            projectScreen.OpenScript(path);
            return;
        }

        await Open(path);
    }

    /// <summary>Shows this screen over the current one: its view shows the file dialog and the wizard once it is active again.</summary>
    private async Task ShowAsync()
    {
        if (_main.Router.GetCurrentViewModel() != this)
        {
            var activated = Activator.Activated.Take(1).ToTask();
            await _main.Router.Navigate.Execute(this);
            await activated;
        }
    }

    /// <summary>
    /// Puts the file first among the recent files and opens it on the project screen; a file that can't be read is
    /// reported and stays on the list.
    /// </summary>
    internal async Task Open(string path)
    {
        path = System.IO.Path.GetFullPath(path);
        _settings.AddRecentFile(path);
        RefreshStoryItems();
        try
        {
            await _main.OpenProjectScreen(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or Newtonsoft.Json.JsonException)
        {
            await MessageInteractions.Error.Handle(e);
        }
    }

    private void RefreshStoryItems()
    {
        var items = _settings.RecentFiles
            .Select((path, order) => (item: new RecentFileViewModel(path, this), order))
            .Where(x => string.IsNullOrWhiteSpace(SearchQuery)
                        || x.item.Name.Contains(SearchQuery.Trim(), StringComparison.CurrentCultureIgnoreCase)
                        || x.item.Path.Contains(SearchQuery.Trim(), StringComparison.CurrentCultureIgnoreCase));
        items = SelectedSortType switch
        {
            RecentFilesSortType.Name => items.OrderBy(x => x.item.Name, StringComparer.CurrentCultureIgnoreCase),
            RecentFilesSortType.Folder => items.OrderBy(x => x.item.Folder, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.item.Name),
            _ => items.OrderBy(x => x.order),
        };

        StoryItems.Clear();
        foreach (var (item, _) in items)
        {
            StoryItems.Add(item);
        }
    }
}

/// <summary>
/// One recent file on the Welcome screen.
/// </summary>
public class RecentFileViewModel : ReactiveObject
{
    public RecentFileViewModel(string path, WelcomeScreenViewModel owner)
    {
        Path = path;
        Name = System.IO.Path.GetFileName(path);
        Folder = System.IO.Path.GetDirectoryName(path) ?? string.Empty;
        Open = ReactiveCommand.CreateFromTask(() => owner.Open(path));
    }

    public string Path { get; }

    public string Name { get; }

    public string Folder { get; }

    public ReactiveCommand<Unit, Unit> Open { get; }
}
