/*
 * Describes border thickness for a cell's four sides, where one flag switches all sides to a
 * single shared stroke.
 */
namespace VALVINOR.Core.Excel
{
    /// <summary>
    /// Толщина границ ячейки
    /// </summary>
    public sealed class ExcelCellThickness
    {
        private const int DefaultStroke = 1;

        private int _top;

        private int _bottom;

        private int _left;

        private int _right;

        public int Top
        {
            // While IsDefault is true, which is the starting state, every side reports Stroke
            // (initially 1). Values set on the sides are kept but hidden, so Top = 3 still reads 1
            // until IsDefault is false.
            get => IsDefault ? Stroke : _top;
            set => _top = value;
        }

        public int Bottom
        {
            get => IsDefault ? Stroke : _bottom;
            set => _bottom = value;
        }

        public int Left
        {
            get => IsDefault ? Stroke : _left;
            set => _left = value;
        }

        public int Right
        {
            get => IsDefault ? Stroke : _right;
            set => _right = value;
        }

        public bool IsDefault { get; set; } = true;

        public int Stroke { get; set; } = DefaultStroke;
    }
}
