/*
 * Returns a snapshot of a file or a folder chosen by option: option 0 reads FilePath as a file
 * into FileInfo, option 1 as a folder into DirectoryInfo. Only the out property of the chosen
 * option is written; the other keeps whatever value it had. GetRepresentation gives the display
 * text for the same two options.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using System;
using System.IO;

namespace Activities.Files;

[LocalizableScreenName(nameof(Properties.Resources.GetInfo_ScreenName), typeof(Properties.Resources))]
[LocalizableDescription(nameof(Properties.Resources.GetInfo_Description), typeof(Properties.Resources))]
[LocalizableOptionList(typeof(Properties.Resources), new[]
{
        nameof(Properties.Resources.GetInfo_Option0),
        nameof(Properties.Resources.GetInfo_Option1),
})]
[LocalizableOptionsDescriptions(typeof(Properties.Resources), new[]
{
        nameof(Properties.Resources.GetInfo_Option0_Description),
        nameof(Properties.Resources.GetInfo_Option1_Description)
})]
[Image(typeof(DeleteFile), "Activities.Files.Icons.get_info.svg")]
[PathIndex(120, 40)]
public class GetInfo : FilesActivityBase
{
    [LocalizableScreenName(nameof(Properties.Resources.GetInfo_FilePath_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.GetInfo_FilePath_Description), typeof(Properties.Resources))]
    [IsFilePathChooser]
    [IsRequired]
    public string FilePath { get; set; }

    [LocalizableScreenName(nameof(Properties.Resources.GetInfo_FileInfo_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.GetInfo_FileInfo_Description), typeof(Properties.Resources))]
    [IsRequired]
    [Options(0)]
    [IsOut]
    public FileInFormation FileInfo { get; set; }

    [LocalizableScreenName(nameof(Properties.Resources.GetInfo_DirectoryInfo_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.GetInfo_DirectoryInfo_Description), typeof(Properties.Resources))]
    [IsRequired]
    [Options(1)]
    [IsOut]
    public DirectoryInformation DirectoryInfo { get; set; }

    public override void Execute(int? optionID)
    {
        // A null option or any value other than 0 or 1 skips the switch and ends at the
        // ArgumentOutOfRangeException below.
        if (optionID.HasValue)
        {
            switch (optionID.GetValueOrDefault())
            {
                case 0:
                    // Checked first because FileInFormation reads Length, which fails for a
                    // missing file; a folder path also fails here.
                    if (!File.Exists(FilePath))
                        throw new FileNotFoundException();

                    FileInfo = new FileInFormation(new FileInfo(FilePath));
                    return;

                case 1:
                    // A file path fails this test too, so each option accepts only its own kind of
                    // object.
                    if (!Directory.Exists(FilePath))
                        throw new DirectoryNotFoundException();

                    DirectoryInfo = new DirectoryInformation(new DirectoryInfo(FilePath));
                    return;
            }
        }

        throw new ArgumentOutOfRangeException("optionID");
    }

    // Picks the display string by option; a null optionID compares unequal to both 0 and 1 and
    // throws.
    public override string GetRepresentation(int? optionID)
    {
        if (optionID == 0)
        {
            return Properties.Resources.GetInfo_Representation_Option0;
        }

        if (optionID == 1)
        {
            return Properties.Resources.GetInfo_Representation_Option1;
        }

        throw new ArgumentOutOfRangeException("optionID");
    }
}
