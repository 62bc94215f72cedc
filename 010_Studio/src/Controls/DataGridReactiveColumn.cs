using Avalonia.Controls;
using Avalonia.Controls.Utils;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;

namespace Studio.Controls;

/// <summary>
/// A grid column whose cells show the row's item through the ReactiveUI view registered for it
/// under <see cref="CellContract"/> (<c>[ViewContract]</c>); an editing cell uses
/// <see cref="CellEditingContract"/> when one is given.
/// </summary>
public class DataGridReactiveColumn : DataGridColumn
{
    public string? CellContract { get; set; }

    public string? CellEditingContract { get; set; }

    protected override Control GenerateElement(DataGridCell cell, object dataItem) => CreateHost(CellContract);

    protected override Control GenerateEditingElement(DataGridCell cell, object dataItem, out ICellEditBinding binding)
    {
        binding = null!;
        return CreateHost(CellEditingContract ?? CellContract);
    }

    protected override object PrepareCellForEdit(Control editingElement, RoutedEventArgs editingEventArgs) => null!;

    // The host's view model follows the cell's data context, the row's item.
    private static Control CreateHost(string? contract)
    {
        var host = new ViewModelViewHost { ViewContract = contract, PageTransition = null };
        host.Bind(ViewModelViewHost.ViewModelProperty, new Binding());
        return host;
    }
}
