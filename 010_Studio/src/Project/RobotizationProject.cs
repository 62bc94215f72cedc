using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Studio.Helpers;

namespace Studio.Project;

/// <summary>
/// A project: a folder, its project file (<c>&lt;Name&gt;.evdador</c>, JSON) and the files it holds, by their paths
/// relative to the folder; one of the scripts is the main one.
/// </summary>
public class RobotizationProject
{
    public string Name { get; set; } = string.Empty;

    public string Version { get; set; } = "1.0.0";

    /// <summary>The main script, relative to <see cref="Directory"/>.</summary>
    public string? MainScript { get; set; }

    public List<string> Files { get; set; } = new();

    /// <summary>The NuGet packages installed through the NuGet manager, id to version; their files are in <see cref="ProjectPackages.Folder"/>.</summary>
    public Dictionary<string, string> NugetPackages { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The project's usings, which the namespaces panel edits beside each script's own.</summary>
    public ObservableCollection<string> Namespaces { get; set; } = new();

    [JsonIgnore]
    public string Directory { get; set; } = string.Empty;

    [JsonIgnore]
    public string FilePath => Path.Combine(Directory, Name + FileExtensions.Evdador);

    public string GetFullPath(string relativePath) => Path.GetFullPath(Path.Combine(Directory, relativePath));

    public static RobotizationProject Load(string path)
    {
        var project = JsonConvert.DeserializeObject<RobotizationProject>(File.ReadAllText(path)) ?? new RobotizationProject();
        project.Directory = Path.GetDirectoryName(Path.GetFullPath(path))!;
        if (string.IsNullOrEmpty(project.Name))
        {
            project.Name = Path.GetFileNameWithoutExtension(path);
        }

        return project;
    }

    /// <summary>A project not yet saved, in the folder of <paramref name="scriptPath"/>, with that script as main.</summary>
    public static RobotizationProject CreateForScript(string scriptPath)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(scriptPath))!;
        var file = Path.GetFileName(scriptPath);
        return new RobotizationProject { Name = Path.GetFileName(directory), Directory = directory, MainScript = file, Files = { file } };
    }

    /// <summary>Writes the project file; <paramref name="previousFilePath"/>, when the name changed, is removed.</summary>
    public void Save(string? previousFilePath = null)
    {
        System.IO.Directory.CreateDirectory(Directory);
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        if (previousFilePath != null && previousFilePath != FilePath && File.Exists(previousFilePath))
        {
            File.Delete(previousFilePath);
        }
    }
}
