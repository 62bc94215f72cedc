/*
 * Sets Result to whether FileDirectoryPath names an existing file or folder, without telling
 * which.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using System;
using System.IO;

namespace Activities.Files;

[LocalizableScreenName(nameof(Properties.Resources.PathExist_ScreenName), typeof(Properties.Resources))]
[LocalizableRepresentation(nameof(Properties.Resources.PathExist_Representation), typeof(Properties.Resources))]
[LocalizableDescription(nameof(Properties.Resources.PathExist_Description), typeof(Properties.Resources))]
[Image(typeof(PathExist), "Activities.Files.Icons.path_exist.svg")]
[PathIndex(120, 20)]
public class PathExist : FilesActivityBase
{
    [LocalizableScreenName(nameof(Properties.Resources.PathExist_FileDirectoryPath_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.PathExist_FileDirectoryPath_Description), typeof(Properties.Resources))]
    [IsFilePathChooser]
    [IsRequired]
    public string FileDirectoryPath { get; set; }

    /// <summary>
    /// Keeps its last value when the empty-path check below throws.
    /// </summary>
    [LocalizableScreenName(nameof(Properties.Resources.PathExist_Result_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.PathExist_Result_Description), typeof(Properties.Resources))]
    [IsOut]
    public bool Result { get; set; }

    public override void Execute(int? optionID)
    {
        // Only null and "" are rejected here; a path of spaces passes and gives Result false.
        if (string.IsNullOrEmpty(FileDirectoryPath))
        {
            throw new ArgumentException(Properties.Resources.FilePathWasNull_Exception);
        }

        // Both Exists calls return false rather than throw on bad paths or denied access, so
        // Result false does not prove the path is absent.
        Result = Directory.Exists(FileDirectoryPath) || File.Exists(FileDirectoryPath);
    }
}
