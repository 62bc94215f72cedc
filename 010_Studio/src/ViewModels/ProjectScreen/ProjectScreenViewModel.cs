using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>
/// Placeholder of the project screen (it joins with its own issue): the main window asks it, when
/// closing, whether unsaved changes may be dropped. With nothing open there is nothing to save.
/// </summary>
public class ProjectScreenViewModel : ReactiveObject
{
    public ReactiveCommand<Unit, bool> SaveOrDiscardChanges { get; } = ReactiveCommand.Create(() => true);
}
