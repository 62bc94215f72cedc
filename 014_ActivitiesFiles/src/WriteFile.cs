/*
 * Writes the Text property to a file with a chosen encoding, either replacing the file's contents
 * or appending to them, depending on the selected option.
 */
using System.Drawing;
using System.Text;
using VALVINOR.Core.Attributes;

namespace Activities.Files;

[LocalizableScreenName("WriteFile_ScreenName", typeof(Properties.Resources))]
[LocalizableRepresentation("WriteFile_Representation", typeof(Properties.Resources))]
[LocalizableDescription("WriteFile_Description", typeof(Properties.Resources))]
[LocalizableOptionList(typeof(Properties.Resources), "WriteFile_Option0", "WriteFile_Option1")]
[LocalizableOptionsDescriptions(typeof(Properties.Resources), "WriteFile_Option0_Description", "WriteFile_Option1_Description")]
[Image(typeof(WriteFile), "Activities.Files.Icons.write_file.svg")]
[PathIndex(120, 110)]
public class WriteFile : FilesActivityBase
{
    [IsFilePathChooser(VALVINOR.Enums.FileType.OpenFile)]
    [IsRequired]
    [LocalizableScreenName("WriteFile_FilePath_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("WriteFile_FilePath_Description", typeof(Properties.Resources))]
    public string FilePath { get; set; }
    
    [IsRequired]
    [LocalizableScreenName("WriteFile_StringText_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("WriteFile_StringText_Description", typeof(Properties.Resources))]
    public string Text { get; set; }
    
    /// <summary>
    /// The encoding name is given to Encoding.GetEncoding on every write; an unknown name throws
    /// there, and nothing in this class catches it.
    /// </summary>
    [LocalizableScreenName("WriteFile_Encode_ScreenName", typeof(Properties.Resources))]
    [LocalizableDescription("WriteFile_Encode_Description", typeof(Properties.Resources))]
    public string Encode { get; set; } = "utf-8";
    
    public override void Execute(int? optionID)
    {
        // Если путь пуст, то исключение.
        if (string.IsNullOrEmpty(FilePath))
        {
            throw new ArgumentException(Properties.Resources.FilePathWasNull_Exception);
        }

        // Only option 0 overwrites; any other value, including null, falls through to append.
        switch (optionID)
        {
            case 0:
                // Перезаписать файл.
                File.WriteAllText(FilePath, Text, Encoding.GetEncoding(Encode));
                break;
            default:
                // Tолько добавить.
                File.AppendAllText(FilePath, Text, Encoding.GetEncoding(Encode));
                break;
        }
    }
}
