/*
 * Lists the direct children of the folder DirPath into ListFilesOrCatalogs: files for option 0,
 * subfolders otherwise. Nothing is searched recursively, and the list is replaced on each run.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace Activities.Files;

[LocalizableScreenName(nameof(Properties.Resources.GetListFilesOrCatalogs_ScreenName), typeof(Properties.Resources))]
[LocalizableRepresentation(nameof(Properties.Resources.GetListFilesOrCatalogs_Representation), typeof(Properties.Resources))]
[LocalizableDescription(nameof(Properties.Resources.GetListFilesOrCatalogs_Description), typeof(Properties.Resources))]
[LocalizableOptionList(typeof(Properties.Resources), new[]
{
        nameof(Properties.Resources.GetListFilesOrCatalogs_Option0),
        nameof(Properties.Resources.GetListFilesOrCatalogs_Option1)
})]
[LocalizableOptionsDescriptions(typeof(Properties.Resources), new[]
{
        nameof(Properties.Resources.GetListFilesOrCatalogs_Option0_Description),
        nameof(Properties.Resources.GetListFilesOrCatalogs_Option1_Description)
})]
[Image(typeof(GetListFilesOrCatalogs), "Activities.Files.Icons.get_list_files_or_catalogs.svg")]
[PathIndex(120, 30)]
public class GetListFilesOrCatalogs : FilesActivityBase
{
    [IsRequired]
    [IsFilePathChooser(FileType.Dir)]
    [LocalizableScreenName(nameof(Properties.Resources.GetListFilesOrCatalogs_DirPath_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.GetListFilesOrCatalogs_DirPath_Description), typeof(Properties.Resources))]
    public string DirPath { get; set; }

    [IsOut]
    [LocalizableScreenName(nameof(Properties.Resources.GetListFilesOrCatalogs_ListFilesOrCatalogs_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.GetListFilesOrCatalogs_ListFilesOrCatalogs_Description), typeof(Properties.Resources))]
    public List<string> ListFilesOrCatalogs { get; set; }

    public override void Execute(int? optionID)
    {
        // A missing folder raises a plain Exception carrying a localized message, not a
        // DirectoryNotFoundException.
        if (!Directory.Exists(DirPath))
            throw new Exception(Properties.Resources.GetListFilesOrCatalogs_Error);

        // Only 0 selects files; a null option or any other value lists folders.
        if (optionID == 0)
        {
            // Each entry is DirPath joined with the name, so a relative DirPath gives relative
            // entries; an empty folder gives an empty list, and the order is not guaranteed.
            ListFilesOrCatalogs = Directory.GetFiles(DirPath).ToList();
        }
        else
        {
            // Same form as the file list; for "C:\d" with subfolder "x" the entry is "C:\d\x".
            ListFilesOrCatalogs = Directory.GetDirectories(DirPath).ToList();
        }
    }
}
