namespace VALVINOR.Core.Excel
{
    /// <summary>
    /// Ячейки в таблице
    /// </summary>
    public sealed class ExcelWorkbookCellsModel
    {
        /// <summary>
        /// Ячейки
        /// </summary>
        public required ExcelCellModel[,] Cells { get; set; }

        /// <summary>
        /// Слитные ячейки
        /// </summary>
        public required bool[,] MergedCells { get; set; }
    }
}
