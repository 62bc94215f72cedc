/*
 * Shows a searchable list of namespace names. SearchQuery is turned into a filter predicate that
 * DynamicData applies to the namespace sequence, and the matches are bound to Namespaces on the UI
 * thread. OkCommand only raises GetSelectedInteraction for a registered handler to act on.
 */
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace UI.ViewModels.TypeBrowser;

public partial class NamespaceBrowserViewModel : ReactiveObject
{
    private readonly IEnumerable<string> _namespaces;
    private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<string> _filteredNamespaces;

    [Reactive]
    public partial string SearchQuery { get; set; }

    public Interaction<Unit, Unit> GetSelectedInteraction { get; set; } = new();

    public NamespaceBrowserViewModel(IEnumerable<string> namespaces)
    {
        _namespaces = namespaces;

        // Typing is throttled for 250 ms and repeated queries are dropped. A blank query keeps
        // every name; otherwise a name matches when it contains the query, ignoring case.
        IObservable<Func<string, bool>> filter =
            this.WhenAnyValue(x => x.SearchQuery).Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                .DistinctUntilChanged().Select(text => new Func<string, bool>((namespaceName) => string.IsNullOrWhiteSpace(text) || namespaceName.Contains(text, StringComparison.InvariantCultureIgnoreCase)));
        
        _namespaces
            .AsObservableChangeSet()
            .Filter(filter)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _filteredNamespaces, 25)
            .Subscribe();

        OkCommand = ReactiveCommand.CreateFromObservable(() => GetSelectedInteraction.Handle(Unit.Default));
    }

    public IEnumerable<string> SelectedNamespaces { get; set; }

    public ReactiveCommand<Unit, Unit> OkCommand { get; set; }

    public System.Collections.ObjectModel.ReadOnlyObservableCollection<string> Namespaces => _filteredNamespaces;
}
