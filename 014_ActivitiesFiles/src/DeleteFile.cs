/*
 * Removes whatever FilePath names, a file or a whole folder, and fails when it names neither.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using System.IO;

namespace Activities.Files;

[LocalizableScreenName(nameof(Properties.Resources.DeleteFile_ScreenName), typeof(Properties.Resources))]
[LocalizableRepresentation(nameof(Properties.Resources.DeleteFile_Representation), typeof(Properties.Resources))]
[LocalizableDescription(nameof(Properties.Resources.DeleteFile_Description), typeof(Properties.Resources))]
[Image(typeof(DeleteFile), "Activities.Files.Icons.delete_file.svg")]
[PathIndex(120, 100)]
public class DeleteFile : FilesActivityBase
{
    [LocalizableScreenName(nameof(Properties.Resources.DeleteFile_FilePath_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.DeleteFile_FilePath_Description), typeof(Properties.Resources))]
    [IsFilePathChooser]
    [IsRequired]
    public string FilePath { get; set; }

    public override void Execute(int? optionID)
    {
        // The file test comes first; a folder path fails File.Exists and falls through to the
        // folder branch.
        if (File.Exists(FilePath))
        {
            File.Delete(FilePath);
        }
        else if (Directory.Exists(FilePath))
        {
            // true deletes the folder with all its files and subfolders; without it a non-empty
            // folder would throw.
            Directory.Delete(FilePath, true);
        }
        else
        {
            // Raised with no message or path, so a missing target stops the run.
            throw new FileNotFoundException();
        }
    }
}
