using System.IO.Abstractions;
using Newtonsoft.Json.Linq;
using Studio.Helpers;

namespace Studio.Project;

// The project screen's services. App registers one of each and MainViewModel hands them to the
// project screen; their members come with the project screen.

/// <summary>Remembers how each open script is shown (folds, scroll, selection).</summary>
public interface IScriptVisualStateManager
{
}

public sealed class ScriptVisualStateManager : IScriptVisualStateManager
{
}

/// <summary>What the platform the Studio runs on offers to the project screen.</summary>
public interface IStudioPlatformOptions
{
}

public sealed class StudioPlatformOptions : IStudioPlatformOptions
{
}

/// <summary>Saves and restores the project screen's dock layout.</summary>
public interface ILayoutSerializer
{
}

public sealed class LayoutSerializer : ILayoutSerializer
{
}

/// <summary>Hosts the code editor's Roslyn workspace.</summary>
public interface IRoslynPadHostProvider
{
}

/// <summary>The code editor without a Roslyn host: no completion beyond the engine's own.</summary>
public sealed class EmptyRoslynPadHostProvider : IRoslynPadHostProvider
{
}

/// <summary>
/// The script templates the New-file wizard offers: each folder of Templates/Scripts beside the program
/// holds a template.json (name, description) and the script file.
/// </summary>
public sealed class ScriptTemplateManager
{
    public ScriptTemplateManager(IFileSystem fileSystem)
    {
        FileSystem = fileSystem;
    }

    public IFileSystem FileSystem { get; }

    public string TemplatesDirectory { get; init; } = Path.Combine(AppContext.BaseDirectory, "Templates", "Scripts");

    public IReadOnlyList<ScriptTemplate> GetTemplates() =>
        TemplateInfo.ReadAll(FileSystem, TemplatesDirectory)
            .Select(x => new ScriptTemplate(x.Name, x.Description, FileSystem.Directory.GetFiles(x.Directory, "*.evvivio").Single()))
            .ToList();

    /// <summary>Writes the template's script to the path (replacing a file there).</summary>
    public void CreateScript(ScriptTemplate template, string path)
    {
        FileSystem.Directory.CreateDirectory(FileSystem.Path.GetDirectoryName(path)!);
        FileSystem.File.Copy(template.Path, path, true);
    }
}

public sealed record ScriptTemplate(string TemplateName, string Description, string Path);

/// <summary>
/// The project templates the New-file wizard offers: each folder of Templates/Projects beside the program
/// holds a template.json (name, description) and the project's files, its project file among them.
/// </summary>
public sealed class ProjectTemplateManager
{
    private readonly IFileSystem _fileSystem = new FileSystem();

    public string TemplatesDirectory { get; init; } = Path.Combine(AppContext.BaseDirectory, "Templates", "Projects");

    public IReadOnlyList<ProjectTemplate> GetTemplates() =>
        TemplateInfo.ReadAll(_fileSystem, TemplatesDirectory)
            .Select(x => new ProjectTemplate(x.Name, x.Description, x.Directory))
            .ToList();

    /// <summary>
    /// Copies the template's files into the project folder; the project file takes the project's name.
    /// Returns the project file.
    /// </summary>
    public string CreateProject(ProjectTemplate template, string projectDirectory, string projectName)
    {
        string projectFile = Path.Combine(projectDirectory, projectName + FileExtensions.Evdador);
        foreach (var file in Directory.GetFiles(template.Directory, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(template.Directory, file);
            if (relative == TemplateInfo.FileName)
            {
                continue;
            }

            string target = Path.GetExtension(file) == FileExtensions.Evdador ? projectFile : Path.Combine(projectDirectory, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        return projectFile;
    }
}

public sealed record ProjectTemplate(string Name, string Description, string Directory);

/// <summary>A template folder's template.json.</summary>
internal sealed record TemplateInfo(string Name, string Description, string Directory)
{
    public const string FileName = "template.json";

    public static IEnumerable<TemplateInfo> ReadAll(IFileSystem fileSystem, string templatesDirectory) =>
        !fileSystem.Directory.Exists(templatesDirectory)
            ? []
            : fileSystem.Directory.GetDirectories(templatesDirectory)
                .Where(directory => fileSystem.File.Exists(fileSystem.Path.Combine(directory, FileName)))
                .Order(StringComparer.Ordinal)
                .Select(directory =>
                {
                    var json = JObject.Parse(fileSystem.File.ReadAllText(fileSystem.Path.Combine(directory, FileName)));
                    return new TemplateInfo((string?)json["Name"] ?? fileSystem.Path.GetFileName(directory), (string?)json["Description"] ?? string.Empty, directory);
                });
}
