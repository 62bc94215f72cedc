/*
 * Writes each DataTable row to a UTF-8 file as one line of values joined by semicolons,
 * overwriting the file. No header line is written.
 */
using System.Data;
using System.IO;
using System.Text;

namespace Studio.Helpers;

internal static class CsvFileCreator
{
    internal static void SaveDataTableInFile(DataTable data, string filePath)
    {
        using var streamWriter = new StreamWriter(filePath, false, Encoding.UTF8);

        foreach (DataRow row in data.Rows)
        {
            streamWriter.WriteLine(string.Join(';', row.ItemArray));
        }
    }
}
