using System.Collections;
using Avalonia;
using Avalonia.Controls;

namespace Studio.Behaviors;

/// <summary>
/// Mirrors the rows selected in a <see cref="DataGrid"/> into a list of its view model, which the
/// view model's commands (delete, copy, rename) read.
/// </summary>
public static class DataGridBehavior
{
    public static readonly AttachedProperty<IList?> SelectedItemsProperty =
        AvaloniaProperty.RegisterAttached<DataGrid, IList?>("SelectedItems", typeof(DataGridBehavior));

    static DataGridBehavior()
    {
        SelectedItemsProperty.Changed.AddClassHandler<DataGrid>((grid, e) =>
        {
            grid.SelectionChanged -= HandleSelectionChanged;
            if (e.NewValue is IList)
                grid.SelectionChanged += HandleSelectionChanged;
        });
    }

    public static IList? GetSelectedItems(DataGrid grid) => grid.GetValue(SelectedItemsProperty);

    public static void SetSelectedItems(DataGrid grid, IList? items) => grid.SetValue(SelectedItemsProperty, items);

    private static void HandleSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not DataGrid grid || e.Source != grid || GetSelectedItems(grid) is not { } items)
            return;
        foreach (var item in e.RemovedItems)
            items.Remove(item);
        foreach (var item in e.AddedItems)
            if (!items.Contains(item))
                items.Add(item);
    }
}
