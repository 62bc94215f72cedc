using Avalonia.Headless.XUnit;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen.Panels.Activities;
using VALVINOR.Core.Base;
using VALVINOR.Logic;
using Xunit;

namespace Studio.Tests;

public class StepPropertiesTests
{
    private static IEnumerable<ActivityTreeItemViewModel> VisibleActivities(IEnumerable<ActivityTreeItemViewModel> items) =>
        items.Where(i => i.IsPassesFilters)
            .SelectMany(i => i.IsCategory ? VisibleActivities(i.Childs) : new[] { i });

    [AvaloniaFact]
    public void Palette_filter_Sleep_leaves_one_activity_and_adds_its_step()
    {
        var panel = new ActivityPanelViewModel();
        // The catalogue holds the built-in activities and the packs beside the engine.
        Assert.Contains(VisibleActivities(panel.ActivityTree), i => i.Activity!.GetType().Assembly.GetName().Name == "Activities.Files");

        panel.ApplyFilter("sleep");

        var sleep = Assert.Single(VisibleActivities(panel.ActivityTree));
        Assert.IsType<Sleep>(sleep.Activity);
        Assert.True(panel.ActivityTree.Single(c => c.IsPassesFilters).IsExpanded);

        AbstractStep? step = null;
        panel.ActivityToAddInScript.Execute(sleep).Subscribe(s => step = s);
        Assert.Equal(typeof(Sleep), Assert.IsType<ExecutableStep>(step).ActivityType);
    }

    [AvaloniaFact]
    public void A_favourite_is_kept_in_the_settings_and_listed_first()
    {
        var panel = new ActivityPanelViewModel();
        panel.ApplyFilter("sleep");
        VisibleActivities(panel.ActivityTree).Single().AddToFavorite.Execute().Subscribe();

        Assert.Contains(typeof(Sleep).FullName, ApplicationSettings.Default.FavoriteActivities);
        Assert.True(ApplicationSettings.TryLoad(out var saved));
        Assert.Contains(typeof(Sleep).FullName, saved.FavoriteActivities);
        var favorites = new ActivityPanelViewModel().ActivityTree[0];
        Assert.True(favorites.IsFavoriteHeader);
        Assert.IsType<Sleep>(Assert.Single(favorites.Childs).Activity);

        favorites.Childs[0].RemoveFromFavorite.Execute().Subscribe();
        Assert.Empty(ApplicationSettings.Default.FavoriteActivities);
        File.Delete(ApplicationSettings.FilePath);
    }
}
