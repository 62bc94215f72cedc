using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace Studio.Controls
{
    /// <summary>A text column whose cells are read-only text boxes, so their text can be selected and copied;
    /// a press on a cell selects its row.</summary>
    public class DataGridTextBoxReadonlyColumn : DataGridTextColumn
    {
        protected override Control GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBox = new TextBox
            {
                IsReadOnly = true,
                BorderThickness = default,
                Background = Brushes.Transparent,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            };
            // The text box takes the press before the grid would select its row, so the row is selected here first.
            textBox.AddHandler(InputElement.PointerPressedEvent, (_, _) => OwningGrid.SelectedItem = textBox.DataContext, RoutingStrategies.Tunnel);
            if (Binding is { } binding)
            {
                textBox.Bind(TextBox.TextProperty, binding);
            }

            return textBox;
        }
    }
}
