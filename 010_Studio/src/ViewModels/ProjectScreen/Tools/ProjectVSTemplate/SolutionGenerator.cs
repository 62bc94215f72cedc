namespace Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate.Interfaces
{
    /// <summary>Writes a Visual Studio solution for a project's code.</summary>
    public interface ISolutionGenerator
    {
    }
}

namespace Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate
{
    public sealed class SolutionGenerator : Interfaces.ISolutionGenerator
    {
    }
}
