/*
 * Renames a file (option 0) or a folder (option 1) in place: the object stays in its folder and
 * only its last name changes to NewName. NewExtension applies to files only and says whether
 * NewName already carries the extension.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using System;
using System.IO;

namespace Activities.Files;

[LocalizableScreenName(nameof(Properties.Resources.Rename_ScreenName), typeof(Properties.Resources))]
[LocalizableDescription(nameof(Properties.Resources.Rename_Description), typeof(Properties.Resources))]
[LocalizableRepresentation(nameof(Properties.Resources.Rename_Representation), typeof(Properties.Resources))]
[LocalizableOptionList(typeof(Properties.Resources), new[]
{
        nameof(Properties.Resources.Rename_Option0_ScreenName),
        nameof(Properties.Resources.Rename_Option1_ScreenName)
})]
[LocalizableOptionsDescriptions(typeof(Properties.Resources), new[]
{
        nameof(Properties.Resources.Rename_Option0_Description),
        nameof(Properties.Resources.Rename_Option1_Description)
})]
[Image(typeof(ReadFile), "Activities.Files.Icons.rename.svg")]
[PathIndex(120, 70)]
public class Rename : FilesActivityBase
{
    [LocalizableScreenName(nameof(Properties.Resources.Rename_PathToObject_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.Rename_PathToObject_Description), typeof(Properties.Resources))]
    [IsFilePathChooser]
    [IsRequired]
    public string PathToObject { get; set; }

    [LocalizableScreenName(nameof(Properties.Resources.Rename_NewName_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.Rename_NewName_Description), typeof(Properties.Resources))]
    [IsRequired]
    public string NewName { get; set; }

    // When false, the file's current extension is added to NewName.
    [LocalizableScreenName(nameof(Properties.Resources.Rename_NewExtension_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.Rename_NewExtension_Description), typeof(Properties.Resources))]
    [Options(0)]
    public bool NewExtension { get; set; }

    public override void Execute(int? optionID)
    {
        if (optionID.HasValue && optionID.GetValueOrDefault() == 0)
        {
            if (File.Exists(PathToObject))
            {
                // Includes the dot, or is empty when the file has none. For "C:\d\a.txt" and
                // NewName "b", NewExtension false gives "C:\d\b.txt"; NewExtension true takes "b"
                // as the whole name, giving "C:\d\b".
                string extension = Path.GetExtension(PathToObject);
                string newName = NewName;
                if (!NewExtension)
                {
                    // A local copy, so a second run does not add the extension again.
                    newName += extension;
                }

                // File.Move throws if a file with the new name already exists in that folder.
                File.Move(PathToObject, Path.Combine(Path.GetDirectoryName(PathToObject), newName));
                return;
            }
            throw new ArgumentException(Properties.Resources.FilePathWasNull_Exception);
        }

        if (optionID.HasValue && optionID.GetValueOrDefault() == 1)
        {
            if (Directory.Exists(PathToObject))
            {
                // NewExtension plays no part here: NewName is the folder's whole new name.
                Directory.Move(PathToObject, Path.Combine(Path.GetDirectoryName(PathToObject), NewName));
                return;
            }
            throw new ArgumentException(Properties.Resources.FilePathWasNull_Exception);
        }

        // Reached for a null option or one other than 0 and 1; the text "optionID" becomes the
        // exception message.
        throw new ArgumentException("optionID");
    }
}
