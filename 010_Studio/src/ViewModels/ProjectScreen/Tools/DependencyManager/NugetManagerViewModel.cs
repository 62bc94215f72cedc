using System.Reactive;
using System.Reactive.Linq;
using NuGet.Protocol;
using NuGet.Common;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using ReactiveUI;
using Studio.Localization;
using Studio.Project;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

/// <summary>A package of the list: a search result or a package of the project (<see cref="IsInstalled"/>).</summary>
public class NugetManagerModel
{
    public NugetManagerModel(IPackageSearchMetadata metadata, bool isInstalled)
    {
        Metadata = metadata;
        IsInstalled = isInstalled;
    }

    public IPackageSearchMetadata Metadata { get; }
    public string Title => string.IsNullOrEmpty(Metadata.Title) ? Metadata.Identity.Id : Metadata.Title;
    public string SmallDescription => (string.IsNullOrEmpty(Metadata.Summary) ? Metadata.Description : Metadata.Summary)?.Split('\n')[0] ?? string.Empty;
    /// <summary>The icon's file, for a package of a local feed.</summary>
    public string? Icon => Metadata.IconUrl is { IsFile: true } url ? url.LocalPath : null;
    /// <summary>Installed in the project.</summary>
    public bool IsInstalled { get; }
}

/// <summary>A node of the dependencies tree: a framework's group (<see cref="FrameworkName"/>, its packages as children) or a package.</summary>
public class NugetDependencyModel
{
    public string? FrameworkName { get; init; }
    public string? Id { get; init; }
    public VersionRange? VersionRange { get; init; }
    public List<NugetDependencyModel> Dependencies { get; init; } = new();
}

/// <summary>A package whose licence must be accepted before it is installed.</summary>
public record NugetLicenseConfirmModel(string PackageId, string? LicenseUrl);

/// <summary>
/// The NuGet manager of a project: searches the feed (the setting <c>NugetFeed</c>) page by page or lists the
/// project's packages, shows the selected package's details, versions and dependencies, and installs, updates or
/// removes it (<see cref="ProjectPackages"/>).
/// </summary>
public class NugetManagerViewModel : ReactiveObject
{
    public const int PageSize = 25;

    private ProjectPackages? _packages;
    private List<NugetManagerModel> _nugetManagerModels = new();
    private NugetManagerModel? _selectedNugetModel;
    private VersionInfo? _selectedVersion;
    private IEnumerable<VersionInfo> _versions = Array.Empty<VersionInfo>();
    private IEnumerable<NugetDependencyModel> _packageDependencies = Array.Empty<NugetDependencyModel>();
    private string? _search, _loadingMessage, _title, _description, _currentVersion, _authors, _license, _tags, _installedVersion;
    private Uri? _licenseUrl, _projectUrl;
    private bool _isLoading, _installedMode, _canRetrySearch, _isSelectedPackageInstalled, _canInstallPackage, _canUpdatePackage, _hasMorePages;

    public NugetManagerViewModel()
    {
        var notLoading = this.WhenAnyValue(x => x.IsLoading).Select(loading => !loading);
        SelectSearch = ReactiveCommand.CreateFromTask(() =>
        {
            InstalledMode = false;
            return LoadAsync(0);
        });
        SelectInstalled = ReactiveCommand.CreateFromTask(() =>
        {
            InstalledMode = true;
            return LoadAsync(0);
        });
        NextPage = ReactiveCommand.CreateFromTask(() => _hasMorePages && !InstalledMode ? LoadAsync(NugetManagerModels.Count) : Task.CompletedTask, notLoading);
        RetrySearch = ReactiveCommand.CreateFromTask(() => LoadAsync(0));
        DownloadPackage = ReactiveCommand.CreateFromTask(InstallAsync, this.WhenAnyValue(x => x.SelectedVersion).Select(v => v != null));
        RemovePackage = ReactiveCommand.CreateFromTask(async () =>
        {
            _packages!.Remove(SelectedNugetModel!.Metadata.Identity.Id);
            await RefreshAsync();
        }, this.WhenAnyValue(x => x.IsSelectedPackageInstalled));

        // A search runs once the text rests.
        this.WhenAnyValue(x => x.Search).Skip(1).Throttle(TimeSpan.FromMilliseconds(700)).Select(_ => Unit.Default)
            .ObserveOn(RxApp.MainThreadScheduler).InvokeCommand(SelectSearch);
        this.WhenAnyValue(x => x.SelectedNugetModel).Subscribe(model => ShowPackageAsync(model));
        this.WhenAnyValue(x => x.SelectedVersion).Subscribe(version => ShowVersionAsync(version));
    }

    /// <summary>The project tree hands in the project whose packages are managed.</summary>
    public void SetRobotizationProject(RobotizationProject project) => _packages = new ProjectPackages(project);

    public List<NugetManagerModel> NugetManagerModels { get => _nugetManagerModels; private set => this.RaiseAndSetIfChanged(ref _nugetManagerModels, value); }
    public string? Search { get => _search; set => this.RaiseAndSetIfChanged(ref _search, value); }
    public NugetManagerModel? SelectedNugetModel { get => _selectedNugetModel; set => this.RaiseAndSetIfChanged(ref _selectedNugetModel, value); }
    public VersionInfo? SelectedVersion { get => _selectedVersion; set => this.RaiseAndSetIfChanged(ref _selectedVersion, value); }
    public IEnumerable<VersionInfo> Versions { get => _versions; private set => this.RaiseAndSetIfChanged(ref _versions, value); }
    public bool IsLoading { get => _isLoading; private set => this.RaiseAndSetIfChanged(ref _isLoading, value); }
    public string? LoadingMessage { get => _loadingMessage; private set => this.RaiseAndSetIfChanged(ref _loadingMessage, value); }
    /// <summary>The list shows the project's packages rather than search results.</summary>
    public bool InstalledMode { get => _installedMode; private set => this.RaiseAndSetIfChanged(ref _installedMode, value); }
    /// <summary>The last load failed (the feed could not be reached).</summary>
    public bool CanRetrySearch { get => _canRetrySearch; private set => this.RaiseAndSetIfChanged(ref _canRetrySearch, value); }
    public bool IsSelectedPackageInstalled { get => _isSelectedPackageInstalled; private set => this.RaiseAndSetIfChanged(ref _isSelectedPackageInstalled, value); }
    public bool CanInstallPackage { get => _canInstallPackage; private set => this.RaiseAndSetIfChanged(ref _canInstallPackage, value); }
    public bool CanUpdatePackage { get => _canUpdatePackage; private set => this.RaiseAndSetIfChanged(ref _canUpdatePackage, value); }

    // The selected package's details.
    public string? Title { get => _title; private set => this.RaiseAndSetIfChanged(ref _title, value); }
    public string? Description { get => _description; private set => this.RaiseAndSetIfChanged(ref _description, value); }
    public string? CurrentVersion { get => _currentVersion; private set => this.RaiseAndSetIfChanged(ref _currentVersion, value); }
    public string? Authors { get => _authors; private set => this.RaiseAndSetIfChanged(ref _authors, value); }
    public string? License { get => _license; private set => this.RaiseAndSetIfChanged(ref _license, value); }
    public string? Tags { get => _tags; private set => this.RaiseAndSetIfChanged(ref _tags, value); }
    public string? InstalledVersion { get => _installedVersion; private set => this.RaiseAndSetIfChanged(ref _installedVersion, value); }
    public Uri? LicenseUrl { get => _licenseUrl; private set => this.RaiseAndSetIfChanged(ref _licenseUrl, value); }
    public Uri? ProjectUrl { get => _projectUrl; private set => this.RaiseAndSetIfChanged(ref _projectUrl, value); }
    public IEnumerable<NugetDependencyModel> PackageDependencies { get => _packageDependencies; private set => this.RaiseAndSetIfChanged(ref _packageDependencies, value); }

    public ReactiveCommand<Unit, Unit> SelectSearch { get; }
    public ReactiveCommand<Unit, Unit> SelectInstalled { get; }
    public ReactiveCommand<Unit, Unit> NextPage { get; }
    public ReactiveCommand<Unit, Unit> RetrySearch { get; }
    /// <summary>Installs the selected version, or updates the installed package to it.</summary>
    public ReactiveCommand<Unit, Unit> DownloadPackage { get; }
    public ReactiveCommand<Unit, Unit> RemovePackage { get; }

    public Interaction<(string Title, string Message), Unit> ShowErrorInteraction { get; } = new();
    /// <summary>The licences to accept before an install; true when accepted.</summary>
    public Interaction<List<NugetLicenseConfirmModel>, bool> ConfirmLicensesInteraction { get; } = new();
    /// <summary>Selects the version (its original text; the first when empty or absent) and answers the one selected.</summary>
    public Interaction<string, string> SelectVersionInteraction { get; } = new();
    /// <summary>The selected version is installed already: true installs it again.</summary>
    public Interaction<Unit, bool> ErrorDuplicateInstallInteraction { get; } = new();
    public Interaction<Unit, Unit> SetSearchFocusInteraction { get; } = new();

    /// <summary>
    /// Fills the list from <paramref name="skip"/> on: a page of search results, or the project's packages. A search
    /// that finds nothing and a feed that can't be reached say so.
    /// </summary>
    private async Task LoadAsync(int skip)
    {
        if (_packages == null)
        {
            return;
        }

        IsLoading = true;
        LoadingMessage = UIElements.NugetManagerWindow_LoadingMessage;
        CanRetrySearch = false;
        try
        {
            List<IPackageSearchMetadata> found;
            if (InstalledMode)
            {
                var metadata = await _packages.Local.GetResourceAsync<PackageMetadataResource>();
                found = new();
                foreach (var package in _packages.Recorded)
                {
                    if (await metadata.GetMetadataAsync(package, _packages.Cache, NuGet.Common.NullLogger.Instance, default) is { } item)
                    {
                        found.Add(item);
                    }
                }
            }
            else
            {
                var search = await _packages.Source.GetResourceAsync<PackageSearchResource>();
                found = (await search.SearchAsync(Search?.Trim() ?? string.Empty, new SearchFilter(false), skip, PageSize, NuGet.Common.NullLogger.Instance, default)).ToList();
                _hasMorePages = found.Count == PageSize;
            }

            var installed = _packages.Recorded.Select(p => p.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var models = found.Select(m => new NugetManagerModel(m, installed.Contains(m.Identity.Id)));
            NugetManagerModels = (skip == 0 ? models : NugetManagerModels.Concat(models)).ToList();
            IsLoading = false;
            if (skip == 0 && !InstalledMode && NugetManagerModels.Count == 0)
            {
                LoadingMessage = string.Format(UIElements.NugetManagerWindow_NothingFound, Search);
                await ShowErrorInteraction.Handle((UIElements.NugetManagerWindow_Title, LoadingMessage));
            }
        }
        catch (Exception e) when (e is not UnhandledInteractionException<(string, string), Unit>)
        {
            IsLoading = false;
            CanRetrySearch = true;
            LoadingMessage = string.Format(UIElements.NugetManagerWindow_FeedError, _packages.Source.PackageSource.Source, e.Message);
            await ShowErrorInteraction.Handle((UIElements.NugetManagerWindow_Title, LoadingMessage));
        }
    }

    /// <summary>Shows the package's versions; the installed one, else the newest, is selected.</summary>
    private async void ShowPackageAsync(NugetManagerModel? model)
    {
        var installed = model == null ? null : _packages!.Recorded.FirstOrDefault(p => string.Equals(p.Id, model.Metadata.Identity.Id, StringComparison.OrdinalIgnoreCase));
        IsSelectedPackageInstalled = installed != null;
        InstalledVersion = installed?.Version.ToNormalizedString();
        if (model == null)
        {
            Versions = Array.Empty<VersionInfo>();
            return;
        }

        var versions = new List<VersionInfo>();
        try
        {
            versions = (await model.Metadata.GetVersionsAsync()).OrderByDescending(v => v.Version).ToList();
        }
        catch (Exception)
        {
            // Out of reach: the listed version only.
        }

        // A package of the project (read from its folder) tells only its own version.
        Versions = versions.Count > 0 ? versions : new List<VersionInfo> { new(model.Metadata.Identity.Version) };

        if (model == SelectedNugetModel)
        {
            await SelectVersionInteraction.Handle(installed?.Version.OriginalVersion ?? model.Metadata.Identity.Version.OriginalVersion ?? string.Empty);
        }
    }

    /// <summary>Shows the details and dependencies of the selected version.</summary>
    private async void ShowVersionAsync(VersionInfo? version)
    {
        var model = SelectedNugetModel;
        var installed = InstalledVersion;
        CanInstallPackage = version != null && installed == null;
        CanUpdatePackage = version != null && installed != null && installed != version.Version.ToNormalizedString();
        if (model == null || version == null)
        {
            return;
        }

        var metadata = model.Metadata;
        if (metadata.Identity.Version != version.Version)
        {
            try
            {
                var resource = await _packages!.Source.GetResourceAsync<PackageMetadataResource>();
                metadata = await resource.GetMetadataAsync(new PackageIdentity(metadata.Identity.Id, version.Version), _packages.Cache,
                    NuGet.Common.NullLogger.Instance, default) ?? metadata;
            }
            catch (Exception)
            {
                // Out of reach: the details of the listed version stay.
            }
        }

        Title = metadata.Identity.Id;
        Description = metadata.Description;
        CurrentVersion = metadata.Identity.Version.ToNormalizedString();
        Authors = metadata.Authors;
        License = metadata.LicenseMetadata?.License;
        LicenseUrl = metadata.LicenseUrl;
        ProjectUrl = metadata.ProjectUrl;
        Tags = metadata.Tags;
        PackageDependencies = metadata.DependencySets
            .Select(g => new NugetDependencyModel
            {
                FrameworkName = g.TargetFramework.GetShortFolderName(),
                Dependencies = g.Packages.Select(p => new NugetDependencyModel { Id = p.Id, VersionRange = p.VersionRange }).ToList(),
            })
            .ToList();
    }

    private async Task InstallAsync()
    {
        var package = new PackageIdentity(SelectedNugetModel!.Metadata.Identity.Id, SelectedVersion!.Version);
        if (InstalledVersion == package.Version.ToNormalizedString())
        {
            if (!await ErrorDuplicateInstallInteraction.Handle(Unit.Default))
            {
                return;
            }

            Directory.Delete(_packages!.PackageDirectory(package), true);
        }

        IsLoading = true;
        LoadingMessage = string.Format(UIElements.NugetManagerWindow_Installing, package);
        try
        {
            await _packages!.InstallAsync(package, async licenses => await ConfirmLicensesInteraction.Handle(licenses));
        }
        catch (Exception e) when (e is not UnhandledInteractionException<List<NugetLicenseConfirmModel>, bool>)
        {
            IsLoading = false;
            await ShowErrorInteraction.Handle((UIElements.NugetManagerWindow_Title, e.Message));
        }

        IsLoading = false;
        await RefreshAsync();
    }

    /// <summary>After an install or a removal: the list again (keeping the selection's package) and its details.</summary>
    private async Task RefreshAsync()
    {
        var id = SelectedNugetModel?.Metadata.Identity.Id;
        if (InstalledMode)
        {
            await LoadAsync(0);
        }
        else
        {
            var installed = _packages!.Recorded.Select(p => p.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
            NugetManagerModels = NugetManagerModels.Select(m => new NugetManagerModel(m.Metadata, installed.Contains(m.Metadata.Identity.Id))).ToList();
        }

        SelectedNugetModel = NugetManagerModels.FirstOrDefault(m => m.Metadata.Identity.Id == id);
    }
}
