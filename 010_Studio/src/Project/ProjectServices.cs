using System.IO.Abstractions;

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

/// <summary>The script templates the New-file wizard offers.</summary>
public sealed class ScriptTemplateManager
{
    public ScriptTemplateManager(IFileSystem fileSystem)
    {
        FileSystem = fileSystem;
    }

    public IFileSystem FileSystem { get; }
}

/// <summary>The project templates the New-file wizard offers.</summary>
public sealed class ProjectTemplateManager
{
}
