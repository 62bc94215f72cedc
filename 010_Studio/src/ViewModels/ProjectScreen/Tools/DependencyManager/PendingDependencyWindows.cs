// Placeholders, until the NuGet manager (issue 38) brings its view model and window: the project tree's view names
// these types. Nothing registers the view model, so the tree's button shows no window yet. That issue replaces this file.
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Project;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager
{
    public class NugetManagerViewModel : ReactiveObject
    {
        public RobotizationProject? Project { get; private set; }

        public void SetRobotizationProject(RobotizationProject project) => Project = project;
    }

}

namespace Studio.Views.ProjectScreen.Tools.DependencyManager
{
    public class NugetManagerView : ReactiveWindow<NugetManagerViewModel>
    {
    }
}
