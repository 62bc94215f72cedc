using Avalonia.Controls;

namespace Studio.Controls;

/// <summary>
/// The activity palette's tree: a row holding an activity, not a category, gets the
/// <c>:activity</c> pseudo-class (the panel gives those rows their context menu and tip). Rows at
/// every depth pass through here, as a tree item hands its rows' preparation to its tree.
/// </summary>
public class ActivityTreeView : TreeView
{
    protected override Type StyleKeyOverride => typeof(TreeView);

    protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
    {
        base.PrepareContainerForItemOverride(container, item, index);
        ((IPseudoClasses)container.Classes).Set(":activity", item is ViewModels.ProjectScreen.Panels.Activities.ActivityTreeItemViewModel { IsNotCategory: true });
    }
}
