using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Localization;
using Studio.Settings;
using VALVINOR.Core;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Panels.Activities;

/// <summary>
/// The activity palette: the engine's catalogue (the built-in activities and every activity pack
/// beside the engine) as a tree of the activities' paths, the favourites first, and a name filter.
/// <see cref="ActivityToAddInScript"/> makes the step of a chosen activity; the project screen adds
/// it to the open script.
/// </summary>
public class ActivityPanelViewModel : ReactiveObject
{
    private readonly ActivityTreeItemViewModel _favorites;
    private string _filterText = string.Empty;
    private ObservableCollection<ActivityTreeItemViewModel> _activityTree = new();

    public ActivityPanelViewModel()
    {
        _favorites = new ActivityTreeItemViewModel(UIElements.Activity_FavoritesCategory, isFavoriteHeader: true) { IsExpanded = true };
        ActivityToAddInScript = ReactiveCommand.Create<ActivityTreeItemViewModel, AbstractStep>(item => StepFactory.Create(item.Activity!));

        ActivityManager.Reload();
        BuildTree();
        ActivityManager.Reloaded += (_, _) => RxApp.MainThreadScheduler.Schedule(BuildTree);

        this.WhenAnyValue(vm => vm.FilterText)
            .Throttle(TimeSpan.FromMilliseconds(200), RxApp.MainThreadScheduler)
            .Subscribe(ApplyFilter);
    }

    public string FilterText
    {
        get => _filterText;
        set => this.RaiseAndSetIfChanged(ref _filterText, value);
    }

    public ObservableCollection<ActivityTreeItemViewModel> ActivityTree
    {
        get => _activityTree;
        private set => this.RaiseAndSetIfChanged(ref _activityTree, value);
    }

    public ReactiveCommand<ActivityTreeItemViewModel, AbstractStep> ActivityToAddInScript { get; }

    /// <summary>Shows only the activities whose name holds the text, and their categories.</summary>
    public void ApplyFilter(string? filter)
    {
        foreach (var item in ActivityTree)
        {
            item.ApplyFilter(filter ?? string.Empty);
        }
    }

    private void BuildTree()
    {
        var roots = new ObservableCollection<ActivityTreeItemViewModel>();
        var favorites = ApplicationSettings.Default.FavoriteActivities;
        _favorites.Childs.Clear();

        foreach (var activity in ActivityManager.List.Where(a => !a.NotForUser && !a.Deprecated))
        {
            var parents = roots;
            var segments = activity.ActivityPath.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            for (var i = 0; i < segments.Length; i++)
            {
                var category = parents.FirstOrDefault(c => c.IsCategory && c.Name == segments[i]);
                if (category is null)
                {
                    category = new ActivityTreeItemViewModel(segments[i], OrderAt(activity, i));
                    parents.Add(category);
                }

                parents = category.Childs;
            }

            parents.Add(new ActivityTreeItemViewModel(activity, OrderAt(activity, segments.Length), SetFavorite));
            if (favorites.Contains(activity.FullName))
            {
                _favorites.Childs.Add(new ActivityTreeItemViewModel(activity, 0, SetFavorite) { IsFavorite = true });
            }
        }

        foreach (var item in Flatten(roots).Where(i => i.IsNotCategory))
        {
            item.IsFavorite = favorites.Contains(item.Activity!.FullName);
        }

        var tree = new ObservableCollection<ActivityTreeItemViewModel>(Sort(roots));
        tree.Insert(0, _favorites);
        _favorites.IsPassesFilters = _favorites.Childs.Count > 0;
        ActivityTree = tree;
        ApplyFilter(FilterText);
    }

    /// <summary>
    /// Keeps an activity's full name in the settings' favourites, or drops it, and mirrors the
    /// favourites category.
    /// </summary>
    private void SetFavorite(ActivityTreeItemViewModel item, bool isFavorite)
    {
        var settings = ApplicationSettings.Default;
        var name = item.Activity!.FullName;
        settings.FavoriteActivities.Remove(name);
        if (isFavorite)
        {
            settings.FavoriteActivities.Add(name);
        }

        settings.Save();
        BuildTree();
    }

    private static int OrderAt(Activity activity, int level) =>
        level < activity.PathIndex.Count ? activity.PathIndex[level] : int.MaxValue;

    private static IEnumerable<ActivityTreeItemViewModel> Sort(IEnumerable<ActivityTreeItemViewModel> items)
    {
        var sorted = items.OrderBy(i => i.Order).ThenBy(i => i.Name).ToList();
        foreach (var item in sorted.Where(i => i.IsCategory))
        {
            var childs = Sort(item.Childs).ToList();
            item.Childs.Clear();
            foreach (var child in childs)
            {
                item.Childs.Add(child);
            }
        }

        return sorted;
    }

    private static IEnumerable<ActivityTreeItemViewModel> Flatten(IEnumerable<ActivityTreeItemViewModel> items) =>
        items.SelectMany(i => Flatten(i.Childs).Prepend(i));
}
