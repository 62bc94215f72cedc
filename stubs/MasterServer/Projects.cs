// Stand-in for the Master's project store, which the Studio uses: projects, project templates, script
// templates and dependencies, each with its uploaded versions. It keeps in memory what it is sent and lists it back.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Xml.Linq;

namespace MasterServer;

public sealed class Projects
{
    private readonly ConcurrentDictionary<string, StoredProject> _projects = new();

    public IEnumerable<ProjectInfo> List(string? type) =>
        _projects.Values.Where(p => type is null || p.Info.Type == type).Select(p => p.Snapshot()).OrderBy(p => p.Name);

    public ProjectInfo? Get(string id) => _projects.TryGetValue(id, out var project) ? project.Snapshot() : null;

    public ProjectInfo Create(string name, string? description, string type)
    {
        var project = new StoredProject(new ProjectInfo(Guid.NewGuid().ToString(), name, description, type, []));
        _projects[project.Info.Id] = project;
        return project.Snapshot();
    }

    /// <summary>
    /// Adds a version, which must be higher than every stored one; gives the refusal, or null when stored. The file is
    /// a zip, or a .nupkg (by its name): a zip whose root holds the package's .nuspec, with the project's name as its id
    /// and the version uploaded.
    /// </summary>
    public string? AddVersion(string id, Version version, string? description, bool isActual, byte[] file, string fileName = "")
    {
        if (!_projects.TryGetValue(id, out var project))
            return $"No project with id {id}.";
        if (fileName.EndsWith(".nupkg", StringComparison.OrdinalIgnoreCase) && !IsPackageOf(file, project.Info.Name, version))
            return $"The package holds no .nuspec at its root for {project.Info.Name} {version}.";
        lock (project)
        {
            if (project.Files.Keys.Any(v => v >= version))
                return $"Version {version} is not higher than the project's latest version.";
            project.Files[version] = file;
            project.Versions.Add(new VersionInfo(version.ToString(), description, isActual, file.LongLength, DateTime.UtcNow));
        }
        return null;
    }

    private static bool IsPackageOf(byte[] file, string name, Version version)
    {
        try
        {
            using var archive = new ZipArchive(new MemoryStream(file));
            var nuspec = archive.Entries.FirstOrDefault(e => e.FullName == e.Name && e.Name.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase));
            if (nuspec is null)
                return false;
            using var stream = nuspec.Open();
            var metadata = XDocument.Load(stream).Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "metadata");
            string? Value(string element) => metadata?.Elements().FirstOrDefault(e => e.Name.LocalName == element)?.Value;
            return Value("id") == name && Version.TryParse(Value("version"), out var packaged) && packaged == version;
        }
        catch (Exception e) when (e is InvalidDataException or System.Xml.XmlException)
        {
            return false;
        }
    }

    public byte[]? File(string id, string version) =>
        _projects.TryGetValue(id, out var project) && Version.TryParse(version, out var v) && project.Files.TryGetValue(v, out var file) ? file : null;

    private sealed record StoredProject(ProjectInfo Info)
    {
        public Dictionary<Version, byte[]> Files { get; } = new();
        public List<VersionInfo> Versions { get; } = new();

        public ProjectInfo Snapshot()
        {
            lock (this)
                return Info with { Versions = Versions.ToArray() };
        }
    }
}

public record ProjectInfo(string Id, string Name, string? Description, string Type, VersionInfo[] Versions);
public record VersionInfo(string Version, string? Description, bool IsActual, long FileSize, DateTime Created);
public record NewProject(string? Name, string? Description, string? Type);
