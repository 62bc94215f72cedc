using ReactiveUI;

namespace Runner.Core.ViewModels;

/// <summary>
/// Base of the Runner's view models.
/// </summary>
public class ViewModelBase : ReactiveObject
{
}
