using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Controls.Utils;
using ReactiveUI;

namespace Studio.Controls
{
    /// <summary>
    /// A grid column whose cells are the registered views of the row's item (its view model): the view of
    /// <see cref="CellContract"/> shows the cell, the view of <see cref="CellEditingContract"/> edits it
    /// (none: the cell is not edited).
    /// </summary>
    public class DataGridReactiveColumn : DataGridColumn
    {
        public string? CellContract { get; set; }

        public string? CellEditingContract { get; set; }

        protected override Control GenerateElement(DataGridCell cell, object dataItem) => CreateHost(dataItem, CellContract);

        protected override Control GenerateEditingElement(DataGridCell cell, object dataItem, out ICellEditBinding? binding)
        {
            // The cell's view writes its own edits to the view model.
            binding = null;
            return CreateHost(dataItem, CellEditingContract ?? CellContract);
        }

        protected override object? PrepareCellForEdit(Control editingElement, RoutedEventArgs editingEventArgs) => null;

        private static Control CreateHost(object dataItem, string? contract) => new ViewModelViewHost
        {
            ViewModel = dataItem,
            ViewContract = contract,
            PageTransition = null,
            HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center,
        };
    }
}
