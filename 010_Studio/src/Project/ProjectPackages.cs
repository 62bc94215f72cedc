using NuGet.Protocol;
using NuGet.Common;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using ObsaNex.Assemblies;
using Splat;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

namespace Studio.Project;

/// <summary>
/// The NuGet packages of a project. The project records the packages installed through the NuGet manager
/// (<see cref="RobotizationProject.NugetPackages"/>); each of them and its dependencies lies in the project's
/// <see cref="Folder"/> as <c>&lt;id&gt;.&lt;version&gt;/</c>, holding its .nupkg and its assemblies for this runtime,
/// which are loaded for the project's scripts through <see cref="IAssemblyLoadContextService"/>.
/// </summary>
public class ProjectPackages
{
    public const string Folder = "packages";

    /// <summary>The framework whose assemblies and dependencies are taken from a package: this runtime's.</summary>
    public static readonly NuGetFramework Framework = NuGetFramework.Parse("net" + Environment.Version.ToString(2));

    private readonly RobotizationProject _project;
    private readonly SourceCacheContext _cache = new();

    /// <param name="feed">The feed packages come from; the setting's when null.</param>
    public ProjectPackages(RobotizationProject project, string? feed = null)
    {
        _project = project;
        Source = Repository.Factory.GetCoreV3(feed ?? ApplicationSettings.Default.NugetFeed);
    }

    public SourceRepository Source { get; }

    /// <summary>The packages folder as a feed: the metadata of the installed packages.</summary>
    public SourceRepository Local => Repository.Factory.GetCoreV3(PackagesDirectory);

    public SourceCacheContext Cache => _cache;

    public string PackagesDirectory => Path.Combine(_project.Directory, Folder);

    /// <summary>The packages the project records.</summary>
    public IEnumerable<PackageIdentity> Recorded =>
        _project.NugetPackages.Select(p => new PackageIdentity(p.Key, NuGetVersion.Parse(p.Value))).ToList();

    /// <summary>A recorded package, or one of the dependencies, is not in the packages folder.</summary>
    public bool HasMissing => !Closure(out _);

    public static IEnumerable<PackageDependency> Dependencies(IEnumerable<PackageDependencyGroup> groups) =>
        NuGetFrameworkUtility.GetNearest(groups, Framework, g => g.TargetFramework)?.Packages ?? Enumerable.Empty<PackageDependency>();

    /// <summary>
    /// Installs the package and the dependencies the folder lacks (the lowest version each range allows), after
    /// <paramref name="confirmLicenses"/> accepted the licences of those that ask for it, and records it in the
    /// project (a recorded other version is replaced). False when the licences were declined.
    /// </summary>
    public async Task<bool> InstallAsync(PackageIdentity package, Func<List<NugetLicenseConfirmModel>, Task<bool>>? confirmLicenses = null,
        CancellationToken token = default)
    {
        var downloads = new Dictionary<string, (PackageIdentity Identity, byte[] Nupkg)>(StringComparer.OrdinalIgnoreCase);
        await CollectAsync(package, downloads, token);
        var licenses = downloads.Values
            .Select(d => new PackageArchiveReader(new MemoryStream(d.Nupkg)).NuspecReader)
            .Where(nuspec => nuspec.GetRequireLicenseAcceptance())
            .Select(nuspec => new NugetLicenseConfirmModel(nuspec.GetId(), nuspec.GetLicenseUrl()))
            .ToList();
        if (licenses.Count > 0 && confirmLicenses != null && !await confirmLicenses(licenses))
        {
            return false;
        }

        foreach (var (identity, nupkg) in downloads.Values)
        {
            Extract(identity, nupkg);
        }

        _project.NugetPackages[package.Id] = package.Version.ToNormalizedString();
        _project.Save();
        Prune();
        Load();
        return true;
    }

    /// <summary>Takes the package out of the project, with the dependencies no other package needs.</summary>
    public void Remove(string id)
    {
        _project.NugetPackages.Remove(id);
        _project.Save();
        Prune();
    }

    /// <summary>Downloads what the packages folder lacks of the recorded packages and loads them.</summary>
    public async Task RestoreAsync(CancellationToken token = default)
    {
        var downloads = new Dictionary<string, (PackageIdentity Identity, byte[] Nupkg)>(StringComparer.OrdinalIgnoreCase);
        foreach (var package in Recorded)
        {
            await CollectAsync(package, downloads, token);
        }

        foreach (var (identity, nupkg) in downloads.Values)
        {
            Extract(identity, nupkg);
        }

        Load();
    }

    /// <summary>Loads the assemblies of the installed packages, so the scripts compile and run against them.</summary>
    public void Load()
    {
        var service = Locator.Current.GetService<IAssemblyLoadContextService>();
        Closure(out var directories);
        foreach (var file in directories.Where(Directory.Exists).SelectMany(d => Directory.EnumerateFiles(d, "*.dll")))
        {
            service?.LoadAssemblyFromFile(file);
        }
    }

    public string PackageDirectory(PackageIdentity package) =>
        Path.Combine(PackagesDirectory, package.Id + "." + package.Version.ToNormalizedString());

    /// <summary>The installed version of the package that satisfies the range, the highest; null when none is.</summary>
    public NuGetVersion? InstalledVersion(string id, VersionRange? range = null)
    {
        if (!Directory.Exists(PackagesDirectory))
        {
            return null;
        }

        return Directory.EnumerateDirectories(PackagesDirectory, id + ".*")
            .Select(d => NuGetVersion.TryParse(Path.GetFileName(d)[(id.Length + 1)..], out var version) ? version : null)
            .Where(v => v != null && (range == null || range.Satisfies(v)))
            .Max();
    }

    /// <summary>Adds the package, unless it is installed, and the dependencies no installed version satisfies.</summary>
    private async Task CollectAsync(PackageIdentity package, Dictionary<string, (PackageIdentity Identity, byte[] Nupkg)> downloads,
        CancellationToken token)
    {
        if (downloads.ContainsKey(package.Id))
        {
            return;
        }

        var finder = await Source.GetResourceAsync<FindPackageByIdResource>(token);
        var local = Path.Combine(PackageDirectory(package), NupkgName(package));
        byte[] nupkg;
        if (File.Exists(local))
        {
            nupkg = await File.ReadAllBytesAsync(local, token);
        }
        else
        {
            using var stream = new MemoryStream();
            if (!await finder.CopyNupkgToStreamAsync(package.Id, package.Version, stream, _cache, NuGet.Common.NullLogger.Instance, token))
            {
                throw new InvalidOperationException($"{package} is not on the feed.");
            }

            nupkg = stream.ToArray();
            downloads[package.Id] = (package, nupkg);
        }

        using var reader = new PackageArchiveReader(new MemoryStream(nupkg));
        foreach (var dependency in Dependencies(reader.NuspecReader.GetDependencyGroups()))
        {
            if (downloads.ContainsKey(dependency.Id))
            {
                continue;
            }

            var version = InstalledVersion(dependency.Id, dependency.VersionRange)
                          ?? dependency.VersionRange.FindBestMatch(await finder.GetAllVersionsAsync(dependency.Id, _cache, NuGet.Common.NullLogger.Instance, token))
                          ?? throw new InvalidOperationException($"{dependency} is not on the feed.");
            await CollectAsync(new PackageIdentity(dependency.Id, version), downloads, token);
        }
    }

    /// <summary>Writes the .nupkg and the package's assemblies for this runtime into its folder.</summary>
    private void Extract(PackageIdentity package, byte[] nupkg)
    {
        var directory = PackageDirectory(package);
        Directory.CreateDirectory(directory);
        File.WriteAllBytes(Path.Combine(directory, NupkgName(package)), nupkg);
        using var reader = new PackageArchiveReader(new MemoryStream(nupkg));
        var lib = NuGetFrameworkUtility.GetNearest(reader.GetLibItems(), Framework, g => g.TargetFramework);
        foreach (var item in lib?.Items.Where(i => i.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) ?? Enumerable.Empty<string>())
        {
            using var source = reader.GetStream(item);
            using var target = File.Create(Path.Combine(directory, Path.GetFileName(item)));
            source.CopyTo(target);
        }
    }

    /// <summary>Deletes the package folders that neither a recorded package nor one of its dependencies uses.</summary>
    private void Prune()
    {
        Closure(out var used);
        if (!Directory.Exists(PackagesDirectory))
        {
            return;
        }

        foreach (var directory in Directory.EnumerateDirectories(PackagesDirectory).Where(d => !used.Contains(d)))
        {
            Directory.Delete(directory, true);
        }
    }

    /// <summary>
    /// The folders of the recorded packages and of their dependencies (read from the installed .nupkg files);
    /// false when one of them is missing.
    /// </summary>
    private bool Closure(out HashSet<string> directories)
    {
        var found = new HashSet<string>(StringComparer.Ordinal);
        var complete = true;

        void Walk(PackageIdentity package)
        {
            var directory = PackageDirectory(package);
            var nupkg = Path.Combine(directory, NupkgName(package));
            if (!found.Add(directory))
            {
                return;
            }

            if (!File.Exists(nupkg))
            {
                complete = false;
                return;
            }

            using var reader = new PackageArchiveReader(nupkg);
            foreach (var dependency in Dependencies(reader.NuspecReader.GetDependencyGroups()))
            {
                if (InstalledVersion(dependency.Id, dependency.VersionRange) is { } version)
                {
                    Walk(new PackageIdentity(dependency.Id, version));
                }
                else
                {
                    complete = false;
                }
            }
        }

        foreach (var package in Recorded)
        {
            Walk(package);
        }

        directories = found;
        return complete;
    }

    private static string NupkgName(PackageIdentity package) => package.Id + "." + package.Version.ToNormalizedString() + ".nupkg";
}
