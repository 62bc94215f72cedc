using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using UI.ViewModels.TypeBrowser;
using VALVINOR.Engine;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The namespaces the expressions of a script compile with: the engine's defaults, the project's
/// (while the script belongs to a project) and the script's own, which are saved with the script.
/// </summary>
public class NamespacesPanelViewModel : ReactiveObject
{
    public NamespacesPanelViewModel(Script script, object? projectTree = null, ObservableCollection<string>? projectNamespaces = null, Action? changed = null)
    {
        ProjectTree = projectTree;
        ProjectNamespaces = projectNamespaces ?? new();
        PluggableNamespaces = new(script.Namespaces);
        // The script's list follows the panel's.
        PluggableNamespaces.CollectionChanged += (_, _) =>
        {
            script.Namespaces.Clear();
            script.Namespaces.AddRange(PluggableNamespaces);
            changed?.Invoke();
        };

        AddScriptNamespacesCommand = ReactiveCommand.CreateFromObservable(() => AddNamespaces(PluggableNamespaces));
        AddProjectNamespacesCommand = ReactiveCommand.CreateFromObservable(() => AddNamespaces(ProjectNamespaces));
        DeleteScriptNamespacesCommand = ReactiveCommand.Create<string>(_ => RemoveSelected(PluggableNamespaces));
        DeleteProjectNamespacesCommand = ReactiveCommand.Create<string>(_ => RemoveSelected(ProjectNamespaces));
        DeleteMouseHoverScriptNamespacesCommand = ReactiveCommand.Create<string>(ns => { PluggableNamespaces.Remove(ns); });
        DeleteMouseHoverProjectNamespacesCommand = ReactiveCommand.Create<string>(ns => { ProjectNamespaces.Remove(ns); });
    }

    /// <summary>
    /// The project the script belongs to, or null for a script on its own.
    /// </summary>
    public object? ProjectTree { get; }

    public ReadOnlyCollection<string> DefaultNamespaces => Coder.DefaultNamespaces.Except(ProjectNamespaces).ToList().AsReadOnly();

    public ObservableCollection<string> ProjectNamespaces { get; }

    public ObservableCollection<string> PluggableNamespaces { get; }

    public ObservableCollection<string> SelectedNameSpaces { get; } = new();

    /// <summary>
    /// The namespaces of the public types of the loaded assemblies, which the picker offers.
    /// </summary>
    public IEnumerable<string> AllNamespaces => UserVariablesPanelViewModel.AllTypes
        .Select(type => type.Namespace)
        .OfType<string>()
        .Distinct()
        .Order()
        .ToList();

    public ReactiveCommand<Unit, Unit> AddScriptNamespacesCommand { get; }
    public ReactiveCommand<Unit, Unit> AddProjectNamespacesCommand { get; }
    public ReactiveCommand<string, Unit> DeleteScriptNamespacesCommand { get; }
    public ReactiveCommand<string, Unit> DeleteProjectNamespacesCommand { get; }
    public ReactiveCommand<string, Unit> DeleteMouseHoverScriptNamespacesCommand { get; }
    public ReactiveCommand<string, Unit> DeleteMouseHoverProjectNamespacesCommand { get; }

    public Interaction<NamespaceBrowserViewModel, bool> ShowNameSpacesInteraction { get; } = new();

    /// <summary>
    /// Shows the picker over the namespaces not yet imported and adds the chosen ones.
    /// </summary>
    private IObservable<Unit> AddNamespaces(ObservableCollection<string> target)
    {
        var imported = DefaultNamespaces.Concat(ProjectNamespaces).Concat(PluggableNamespaces).ToHashSet();
        var browser = new NamespaceBrowserViewModel(AllNamespaces.Where(ns => !imported.Contains(ns)).ToList());
        return ShowNameSpacesInteraction.Handle(browser).ObserveOn(RxApp.MainThreadScheduler).Select(ok =>
        {
            if (ok)
                foreach (var ns in browser.SelectedNamespaces ?? [])
                    if (!target.Contains(ns))
                        target.Add(ns);
            return Unit.Default;
        });
    }

    private void RemoveSelected(ObservableCollection<string> target)
    {
        foreach (var ns in SelectedNameSpaces.ToList())
            target.Remove(ns);
        SelectedNameSpaces.Clear();
    }
}
