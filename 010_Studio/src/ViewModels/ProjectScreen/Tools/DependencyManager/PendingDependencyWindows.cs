// Placeholders, until the NuGet manager (issue 38) and the dependency manager's own window bring their view
// models and windows: the project tree's view names these types. Nothing registers the view models, so the tree's
// buttons show no window yet. Those issues replace this file.
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Project;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager
{
}

namespace Studio.Views.ProjectScreen.Tools.DependencyManager
{
    public class DependencyManagerView : ReactiveWindow<DependencyManagerViewModel>
    {
    }
}
