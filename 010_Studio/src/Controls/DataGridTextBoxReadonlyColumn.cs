using Avalonia.Controls;
using Avalonia.Media;

namespace Studio.Controls
{
    /// <summary>A text column whose cells are read-only text boxes, so their text can be selected and copied.</summary>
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
            if (Binding is { } binding)
            {
                textBox.Bind(TextBox.TextProperty, binding);
            }

            return textBox;
        }
    }
}
