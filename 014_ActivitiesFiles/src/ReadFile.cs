/*
 * Reads the whole text of the file FilePath into Content, decoding it with the encoding named by
 * Encode.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using System.IO;
using System.Text;

namespace Activities.Files
{
    [LocalizableScreenName(nameof(Properties.Resources.ReadFile_ScreenName), typeof(Properties.Resources))]
    [LocalizableRepresentation(nameof(Properties.Resources.ReadFile_Representation), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.ReadFile_Description), typeof(Properties.Resources))]
    [Image(typeof(ReadFile), "Activities.Files.Icons.read_file.svg")]
    [SuggestedForFileTypes(nameof(FilePath), ".txt", ".log", ".json", ".xml", ".ps1")]
    [PathIndex(120, 50)]
    public class ReadFile : FilesActivityBase
    {
        [LocalizableScreenName(nameof(Properties.Resources.ReadFile_FilePath_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.ReadFile_FilePath_Description), typeof(Properties.Resources))]
        [IsFilePathChooser(FileType.File)]
        [IsRequired]
        public string FilePath { get; set; }

        [LocalizableScreenName(nameof(Properties.Resources.ReadFile_StringContent_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.ReadFile_StringContent_Description), typeof(Properties.Resources))]
        [IsOut]
        [IsRequired]
        public string Content { get; set; }

        /// <summary>
        /// Any name Encoding.GetEncoding knows works; code page names such as windows-1251 depend
        /// on the provider registered in FilesActivityBase. An unknown name throws
        /// ArgumentException at run time.
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.ReadFile_Encode_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.ReadFile_Encode_Description), typeof(Properties.Resources))]
        public string Encode { get; set; } = "utf-8";

        public override void Execute(int? optionID)
        {
            // Checked first so a missing file gives the localized message with the path appended
            // on its own line.
            if (File.Exists(FilePath))
            {
                // The file is read in one call and held in memory as one string; a byte order mark
                // in the file can take precedence over Encode.
                Content = File.ReadAllText(FilePath, Encoding.GetEncoding(Encode));
                return;
            }
            throw new FileNotFoundException(Properties.Resources.FileNotFound_Exception + '\n' + FilePath);
        }
    }
}
