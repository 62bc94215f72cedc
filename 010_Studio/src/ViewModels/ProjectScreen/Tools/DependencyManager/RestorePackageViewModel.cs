using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Localization;
using Studio.Project;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

/// <summary>A project opened without some of its packages: Load downloads them from the feed and loads them, Close leaves them out.</summary>
public class RestorePackageViewModel : ReactiveObject
{
    private string? _loadingMessage;

    public RestorePackageViewModel(RobotizationProject project)
    {
        var packages = new ProjectPackages(project);
        LoadingMessage = string.Join(", ", packages.Recorded);
        LoadCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            LoadingMessage = UIElements.NugetManagerWindow_LoadingMessage;
            try
            {
                await packages.RestoreAsync();
            }
            catch (Exception e)
            {
                LoadingMessage = string.Format(UIElements.RestorePackageWindow_Failed, e.Message);
                return;
            }

            await CloseWindowInteraction.Handle(Unit.Default);
        });
        CloseCommand = ReactiveCommand.CreateFromObservable(() => CloseWindowInteraction.Handle(Unit.Default));
    }

    public string? LoadingMessage { get => _loadingMessage; set => this.RaiseAndSetIfChanged(ref _loadingMessage, value); }

    public ReactiveCommand<Unit, Unit> LoadCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public Interaction<Unit, Unit> CloseWindowInteraction { get; } = new();
}
