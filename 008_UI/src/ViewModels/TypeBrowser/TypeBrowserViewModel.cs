/*
 * Lets the user pick a type from a searchable list and build a closed type from it. Selecting a
 * generic type definition creates one child TypeBrowserViewModel per generic parameter; each child
 * shares the same type list and carries its parameter name. A child's SelectGenericType command
 * makes the parent raise ShowGenericTypeBrowser with that child. CreateType stays disabled until a
 * type is selected and every child has its own CreatedType, then closes the definition over those
 * types: List`1 with an Int32 child gives List<Int32>. Children are full browsers, so nested
 * generic arguments repeat the same steps.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace UI.ViewModels.TypeBrowser;

public partial class TypeBrowserViewModel : ReactiveObject
{
    private readonly IEnumerable<Type> _types;
    private readonly ReadOnlyObservableCollection<Type> _filteredTypes;
    private readonly ObservableAsPropertyHelper<IEnumerable<TypeBrowserViewModel>> _genericTypes;
    private readonly ObservableAsPropertyHelper<Type> _createdType;
    private readonly ObservableAsPropertyHelper<bool> _isGenericTypeDefinition;

    /// <summary>
    /// The public constructor builds a root browser with no parameter name, so its
    /// SelectGenericType command stays disabled.
    /// </summary>
    public TypeBrowserViewModel(IEnumerable<Type> types) : this(types, null)
    {
    }

    [Reactive]
    public partial string SearchQuery { get; set; }
    public string GenericParameterName { get; }

    public Interaction<TypeBrowserViewModel, Unit> ShowGenericTypeBrowser { get; } = new();

    private TypeBrowserViewModel(IEnumerable<Type> types, string? genericParameterName)
    {
        _types = types ?? throw new ArgumentNullException(nameof(types));
        GenericParameterName = genericParameterName;

        var filter =
            this.WhenAnyValue(x => x.SearchQuery).Throttle(TimeSpan.FromMilliseconds(250), RxApp.TaskpoolScheduler)
                .DistinctUntilChanged().Select(text =>
                {
                    return new Func<Type, bool>((type) =>
                    {
                        if (string.IsNullOrWhiteSpace(text))
                        {
                            return true;
                        }

                        // An empty separator array splits on whitespace, so "list generic" becomes
                        // two words, and each must appear in FullName ignoring case.
                        string[] seperateWords = text.Split(new string [] {}, StringSplitOptions.RemoveEmptyEntries);

                        if (seperateWords.Length == 1)
                        {
                            // A single word is matched against the trimmed query.
                            return ContainsSearchText(type, text.Trim());
                        }

                        return Array.TrueForAll(seperateWords, word => ContainsSearchText(type, word));
                    });
                });

        types
            .AsObservableChangeSet()
            .Filter(filter)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _filteredTypes, 25)
            .Subscribe();

        this.WhenAnyValue(x => x.SelectedType)
            .Select(type => type?.IsGenericTypeDefinition ?? false)
            .ToProperty(this, nameof(IsGenericTypeDefinition), out _isGenericTypeDefinition);

        this.WhenAnyValue(x => x.SelectedType)
            .Select(type =>
            {
                // Child order follows GetGenericArguments, and CreateTypeImpl relies on that order
                // when it passes the children's types to MakeGenericType.
                if (type?.IsGenericTypeDefinition ?? false)
                {
                    var types = type.GetGenericArguments();

                    var viewModels = new TypeBrowserViewModel[types.Length];

                    for (var i = 0; i < types.Length; i++)
                    {
                        viewModels[i] = new TypeBrowserViewModel(_types, types[i].Name);
                    }

                    return viewModels;
                }
                else
                {
                    // Null, rather than an empty array, marks a non-generic or missing selection;
                    // the count and CreateTypeImpl both test for null.
                    return null;
                }
            })
            .ToProperty(this, nameof(GenericTypes), out _genericTypes);

        // Switch keeps only the latest set of children, and SubscribeMany drops each child's
        // subscription when that set is replaced.
        this.WhenAnyValue(x => x.GenericTypes)
            .WhereNotNull()
            .Select(genericTypes => genericTypes.AsObservableChangeSet())
            .Switch()
            .SubscribeMany(type => type.SelectGenericType
                .SelectMany(_ => ShowGenericTypeBrowser.Handle(type))
                .Subscribe())
            .Subscribe();

        // This is enabled only on children, where GenericParameterName is set.
        SelectGenericType = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.GenericParameterName,
            (string name) => name != null));

        // Without children nothing is missing, so the count is 0 at once. This also gives
        // CombineLatest a first count before any type is selected.
        var countWhenNoGenericTypes = this.WhenAnyValue(x => x.GenericTypes)
            .Where(genericTypes => genericTypes == null)
            .Select(_ => 0);

        var countWhenAtLeastOneGenericTypeIsMissing = this.WhenAnyValue(x => x.GenericTypes)
            .WhereNotNull()
            .Select(genericTypes => genericTypes.AsObservableChangeSet())
            .Switch()
            .AutoRefresh(x => x.CreatedType)
            .Filter(x => x.CreatedType == null)
            .Count();

        var count = Observable.Merge(countWhenAtLeastOneGenericTypeIsMissing, countWhenNoGenericTypes);

        // This is enabled only when a type is selected and no child still lacks a CreatedType.
        CreateType = ReactiveCommand.Create(CreateTypeImpl,
            this.WhenAnyValue(x => x.SelectedType).CombineLatest(count,
                (selectedType, count) => selectedType != null && count == 0));

        // CreatedType holds the last result of CreateType, and the parent reads it from each
        // child.
        CreateType.ToProperty(this, nameof(CreatedType), out _createdType);
    }

    private Type CreateTypeImpl()
    {
        // A generic definition is closed over the children's built types in parameter order; a
        // non-generic selection is returned as it is.
        if (GenericTypes != null)
        {
            var types = GenericTypes.Select(t => t.CreatedType).ToArray();

            return SelectedType.MakeGenericType(types!);
        }
        else
        {
            return SelectedType;
        }
    }

    public ReadOnlyObservableCollection<Type> Types => _filteredTypes;

    #region Type Properties

    public IEnumerable<TypeBrowserViewModel> GenericTypes => _genericTypes.Value;

    public Type CreatedType => _createdType.Value;
    public bool IsGenericTypeDefinition => _isGenericTypeDefinition.Value;

    [Reactive] public partial Type SelectedType { get; set; }

    private static bool ContainsSearchText(Type type, string text)
    {
        return type.FullName.Contains(text, StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    #region Commands

    public ReactiveCommand<Unit, Unit> SelectGenericType { get; }
    public ReactiveCommand<Unit, Type> CreateType { get; }

    #endregion
}
