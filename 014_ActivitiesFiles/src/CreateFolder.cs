/*
 * Creates the folder named by NewFolderPath when the step runs, as one of the file steps built on
 * FilesActivityBase.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using System.IO;

namespace Activities.Files;

[LocalizableScreenName(nameof(Properties.Resources.CreateFolder_ScreenName), typeof(Properties.Resources))]
[LocalizableRepresentation(nameof(Properties.Resources.CreateFolder_Representation), typeof(Properties.Resources))]
[LocalizableDescription(nameof(Properties.Resources.CreateFolder_Description), typeof(Properties.Resources))]
[Image(typeof(CreateFolder), "Activities.Files.Icons.create_folder.svg")]
[PathIndex(120, 10)]
public class CreateFolder : FilesActivityBase
{
    [LocalizableScreenName(nameof(Properties.Resources.CreateFolder_NewFolderPath_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.CreateFolder_NewFolderPath_Description), typeof(Properties.Resources))]
    [IsFilePathChooser(FileType.Dir)]
    [IsRequired]
    public string NewFolderPath { get; set; }

    public override void Execute(int? optionID)
    {
        // Directory.CreateDirectory also makes each missing parent folder and does nothing when
        // the folder is already there, so a second run is no error; with only "C:\a" present,
        // "C:\a\b\c" creates b and then c.
        Directory.CreateDirectory(NewFolderPath);
    }
}
