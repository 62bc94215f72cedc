/*
 * Holds one table cell's order, grid position, size, text, font size, per-side border values and
 * thickness object, with no behaviour of its own.
 */
namespace VALVINOR.Core.Excel
{
    /// <summary>
    /// Ячейка в таблице
    /// </summary>
    public sealed class ExcelCellModel
    {
        public int Order { get; set; }

        public int ColumnIndex { get; set; }

        public int RowIndex { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Top { get; set; }

        public int Left { get; set; }

        /// <summary>
        /// Because it is required, every object initializer must assign this property.
        /// </summary>
        public required ExcelCellThickness ExcelCellThickness { get; set; }

        public string Text { get; set; }

        public int FontSize { get; set; }

        public short BorderLeft { get; set; }

        public short BorderTop { get; set; }

        public short BorderRight { get; set; }

        public short BorderBottom { get; set; }
    }
}
