using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using System.IO;
using System.Linq;
using System;

namespace Activities.Files;

[LocalizableScreenName(nameof(Properties.Resources.CopyFileCatalog_ScreenName), typeof(Properties.Resources))]
[LocalizableRepresentation(nameof(Properties.Resources.CopyFileCatalog_Representation), typeof(Properties.Resources))]
[LocalizableDescription(nameof(Properties.Resources.CopyFileCatalog_Description), typeof(Properties.Resources))]
[Image(typeof(CopyFileCatalog), "Activities.Files.Icons.copy_file_catalog.svg")]
[PathIndex(120, 60)]
public class CopyFileCatalog : FilesActivityBase
{
    [LocalizableScreenName(nameof(Properties.Resources.CopyFileCatalog_PathFrom_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.CopyFileCatalog_PathFrom_Description), typeof(Properties.Resources))]
    [IsFilePathChooser]
    [IsRequired]
    public string PathFrom { get; set; }

    [LocalizableScreenName(nameof(Properties.Resources.CopyFileCatalog_PathTo_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.CopyFileCatalog_PathTo_Description), typeof(Properties.Resources))]
    [IsFilePathChooser]
    [IsRequired]
    public string PathTo { get; set; }

    [LocalizableScreenName(nameof(Properties.Resources.CopyFileCatalog_WithDeleteFrom_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.CopyFileCatalog_WithDeleteFrom_Description), typeof(Properties.Resources))]
    public bool WithDeleteFrom { get; set; }

    [LocalizableScreenName(nameof(Properties.Resources.CopyFileCatalog_WithDeleteTo_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.CopyFileCatalog_WithDeleteTo_Description), typeof(Properties.Resources))]
    public bool WithDeleteTo { get; set; }

    public override void Execute(int? optionID)
    {
        // A path with no folder part is resolved against the process's current directory. This
        // keeps later GetDirectoryName calls from returning an empty string for a bare name.
        if (string.IsNullOrWhiteSpace(Path.GetDirectoryName(this.PathFrom)))
            PathFrom = Path.Combine(Directory.GetCurrentDirectory(), PathFrom);

        if (string.IsNullOrWhiteSpace(Path.GetDirectoryName(this.PathTo)))
            PathTo = Path.Combine(Directory.GetCurrentDirectory(), PathTo);

        // Nothing is copied when the destination is the source's own parent folder, or when one
        // existing file is both source and destination. For example, PathFrom "C:\data\a.txt" with
        // PathTo "C:\data" returns here.
        if (Path.GetDirectoryName(this.PathFrom) == PathTo.Trim() || (File.Exists(PathTo) && this.PathFrom.Trim() == PathTo.Trim()))
            return;

        string? nameFileTo = null;
        // The destination is worked out in a local, so the PathTo setting stays as it is for the
        // next run.
        string pathTo = PathTo;
        // A missing destination with no dot in its last name is taken as a folder and created.
        if (!Directory.Exists(this.PathTo) && !File.Exists(this.PathTo) && !Path.GetFileName(this.PathTo).Contains("."))
        {
            Directory.CreateDirectory(this.PathTo);
        }
        else if (!Directory.Exists(this.PathTo) && !File.Exists(this.PathTo))
        {
            // Any other missing destination is taken as a file path. It is cut down to its
            // parent folder and the file name is kept apart. For example, "C:\out\b.txt" becomes
            // pathTo "C:\out" and nameFileTo "b.txt".
            var parentFolder = Path.GetDirectoryName(this.PathTo);
            nameFileTo = Path.GetFileName(this.PathTo);
            pathTo = parentFolder;
            if (!Directory.Exists(parentFolder))
            {
                Directory.CreateDirectory(parentFolder);
            }
        }

        // pathTo now names an existing file or folder.
        var attr = File.GetAttributes(pathTo);
        // For a folder destination with no split-off file name, a source folder lands inside it
        // under its own name, and a source file is copied into it.
        if (attr.HasFlag(FileAttributes.Directory) && nameFileTo == null)
        {
            attr = File.GetAttributes(this.PathFrom);
            if (attr.HasFlag(FileAttributes.Directory))
            {
                pathTo = Path.Combine(pathTo, Path.GetFileName(PathFrom));
                // isFirst lets CopyDir skip the subfolder pass when the target lies directly
                // inside the source, so the copy is not walked into again.
                CopyDir(PathFrom, pathTo, isFirst: true);
                // The source folder goes only once no file is left in it, so a file kept
                // because its target already exists is not lost with it.
                if (WithDeleteFrom && !Directory.EnumerateFiles(PathFrom, "*", SearchOption.AllDirectories).Any())
                    Directory.Delete(PathFrom, WithDeleteFrom);
            }
            else
            {
                CopyFile(PathFrom, pathTo);
            }
        }
        else
        {
            // A file destination, or a folder plus a split-off name, accepts only a file as the
            // source.
            attr = File.GetAttributes(this.PathFrom);
            if (attr.HasFlag(FileAttributes.Directory))
                throw new InvalidDataException();

            CopyFile(PathFrom, pathTo, true, nameFileTo); // Указывается полный путь до файла + родитель папки назначения.
        }
    }

    /// <summary>
    /// When fileToFile is false, pathTo is a folder and the source name is appended. When it is
    /// true, pathTo is the full target, or a folder plus nameFileTo.
    /// </summary>
    private void CopyFile(string pathFrom, string pathTo, bool fileToFile = false, string nameFileTo = null)
    {
        if (!fileToFile)
        {//копирование файла в папку
            pathTo = Path.Combine(pathTo, Path.GetFileName(pathFrom));
        }
        else
        {//копирование файла в файл
            pathTo = nameFileTo == null ? pathTo : Path.Combine(pathTo, nameFileTo);
        }

        // WithDeleteTo overwrites an existing target. Without it, an existing target is left
        // untouched and no copy is made, and the source is kept too.
        if (WithDeleteTo)
        {
            File.Copy(pathFrom, pathTo, WithDeleteTo);
        }
        else if (!File.Exists(pathTo))
        {
            File.Copy(pathFrom, pathTo);
        }
        else
        {
            return;
        }

        if (WithDeleteFrom)
        {
            File.Delete(pathFrom);
        }
    }

    /// <summary>
    /// Creates ToDir, copies the top-level files, then recurses into subfolders.
    /// </summary>
    private void CopyDir(string FromDir, string ToDir, bool isFirst = false)
    {
        Directory.CreateDirectory(ToDir);
        var files = Directory.GetFiles(FromDir).Select(c => new FileInfo(c).Name).ToList();
        foreach (var file in files)
        {
            var sourceFile = Path.Combine(FromDir, file);
            CopyFile(sourceFile, ToDir);
        }

        foreach (var directory in Directory.GetDirectories(FromDir))
        {
            // A subfolder is copied when its target does not exist yet, or over it when
            // WithDeleteTo is set.
            if (!Directory.Exists(Path.Combine(ToDir, Path.GetFileName(directory))) || WithDeleteTo)
            {
                if (!isFirst || !(Path.GetDirectoryName(ToDir) == FromDir.Trim()))
                {
                    var targetSubfolder = Path.Combine(ToDir, Path.GetFileName(directory));
                    if (File.Exists(targetSubfolder) && WithDeleteTo)
                    {
                        Directory.Delete(targetSubfolder, WithDeleteTo);
                        CopyDir(directory, targetSubfolder);
                    }
                    else if (!File.Exists(targetSubfolder))
                    {
                        CopyDir(directory, targetSubfolder);
                    }
                }
            }
        }
    }
}
