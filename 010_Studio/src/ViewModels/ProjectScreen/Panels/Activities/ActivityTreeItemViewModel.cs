using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using Studio.Assistive;
using VALVINOR.Core;
using VALVINOR.Enums;

namespace Studio.ViewModels.ProjectScreen.Panels.Activities;

/// <summary>
/// One row of the activity palette: a category (a segment of the activities' paths, or the
/// favourites header) holding its rows, or one activity of the engine's catalogue.
/// </summary>
public class ActivityTreeItemViewModel : ReactiveObject
{
    private bool _isExpanded;
    private bool _isPassesFilters = true;
    private bool _isFavorite;

    /// <summary>A category row.</summary>
    public ActivityTreeItemViewModel(string name, int order = int.MaxValue, bool isFavoriteHeader = false)
    {
        Name = name;
        Order = order;
        IsFavoriteHeader = isFavoriteHeader;
        AddToFavorite = ReactiveCommand.Create(() => { });
        RemoveFromFavorite = ReactiveCommand.Create(() => { });
        OpenInKnowledgeBase = ReactiveCommand.Create(() => { });
    }

    /// <summary>An activity row; the favourite commands tell the palette, which keeps the list.</summary>
    public ActivityTreeItemViewModel(Activity activity, int order, Action<ActivityTreeItemViewModel, bool> setFavorite)
    {
        Activity = activity;
        Name = activity.ScreenName;
        Order = order;
        AddToFavorite = ReactiveCommand.Create(() => setFavorite(this, true));
        RemoveFromFavorite = ReactiveCommand.Create(() => setFavorite(this, false));
        OpenInKnowledgeBase = ReactiveCommand.Create(() => KnowledgeBaseManager.OpenActivityPageInBrowser(activity.PageAdress));
    }

    public Activity? Activity { get; }

    public string Name { get; }

    /// <summary>Place among its siblings, from the activity's PathIndex.</summary>
    public int Order { get; }

    public string Description => Activity?.Description ?? string.Empty;

    public byte[]? ImageData => Activity?.ImageData;

    public ImageKind ImageKind => Activity?.ImageKind ?? ImageKind.Bitmap;

    public ObservableCollection<ActivityTreeItemViewModel> Childs { get; } = new();

    public bool IsCategory => Activity is null;

    public bool IsNotCategory => !IsCategory;

    public bool IsFavoriteHeader { get; }

    public bool IsFavorite
    {
        get => _isFavorite;
        set => this.RaiseAndSetIfChanged(ref _isFavorite, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    /// <summary>False when neither this row nor, for a category, any row under it matches the filter.</summary>
    public bool IsPassesFilters
    {
        get => _isPassesFilters;
        set => this.RaiseAndSetIfChanged(ref _isPassesFilters, value);
    }

    public ReactiveCommand<Unit, Unit> AddToFavorite { get; }

    public ReactiveCommand<Unit, Unit> RemoveFromFavorite { get; }

    public ReactiveCommand<Unit, Unit> OpenInKnowledgeBase { get; }

    /// <summary>
    /// Shows an activity whose name holds the filter, and a category that holds such an activity
    /// (opened while a filter is set). Returns whether the row stays visible.
    /// </summary>
    internal bool ApplyFilter(string filter)
    {
        var noFilter = string.IsNullOrWhiteSpace(filter);
        if (IsNotCategory)
        {
            return IsPassesFilters = noFilter || Name.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        var anyChild = false;
        foreach (var child in Childs)
        {
            anyChild |= child.ApplyFilter(filter);
        }

        if (!noFilter)
        {
            IsExpanded = anyChild;
        }

        return IsPassesFilters = anyChild;
    }
}
