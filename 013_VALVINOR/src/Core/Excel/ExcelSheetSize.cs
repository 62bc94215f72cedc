/*
 * Carries a sheet's row and column counts as settable integers.
 */
namespace VALVINOR.Core.Excel
{
    /// <summary>
    /// Размер листа
    /// </summary>
    public sealed class ExcelSheetSize
    {
        public int Rows { get; set; }

        public int Columns { get; set; }
    }
}
