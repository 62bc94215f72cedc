using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using QLicense;
using ReactiveUI;
using Studio.Interactions;
using Studio.Settings;

namespace Studio.ViewModels.WelcomeScreen;

/// <summary>
/// How the recent files are ordered.
/// </summary>
public enum RecentFilesSortType
{
    LastOpened,
    Name,
    Folder
}

/// <summary>
/// The Welcome screen: recent files (searched and sorted), the version, the licence and the start commands.
/// </summary>
public class WelcomeScreenViewModel : ReactiveObject, IRoutableViewModel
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
            var path = await ShowSingleFileSelectionDialogInteraction.Handle(Unit.Default);
            if (!string.IsNullOrEmpty(path))
            {
                await Open(path);
            }
        });
        // The New-file wizard joins with its own issue; until then these stay disabled.
        var wizardAvailable = Observable.Return(false);
        CreateNew = ReactiveCommand.Create(() => { }, wizardAvailable);
        CreateNewScriptCommand = ReactiveCommand.Create(() => { }, wizardAvailable);
        CreateNewProjectCommand = ReactiveCommand.Create(() => { }, wizardAvailable);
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
