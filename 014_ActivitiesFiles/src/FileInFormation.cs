/*
 * Serializable snapshot of a file's FileInfo values, taken once in the constructor; GetInfo fills
 * it for its file option, and Directory holds the same kind of snapshot for the containing folder.
 */
using System;
using System.IO;

namespace Activities.Files;

[Serializable]
public class FileInFormation
{
    public DateTime CreationTime { get; set; }

    public DateTime CreationTimeUtc { get; set; }

    public DirectoryInformation Directory { get; set; }

    public string DirectoryName { get; set; }

    public bool Exists { get; set; }

    public string Extension { get; set; }

    public string Fullname { get; set; }

    public bool IsReadOnly { get; set; }

    public DateTime LastAccessTime { get; set; }

    public DateTime LastAccessTimeUtc { get; set; }

    public DateTime LastWriteTime { get; set; }

    public DateTime LastWriteTimeUtc { get; set; }

    public long Length { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// A null fileInfo throws on the first property read, and Length throws for a file that is not
    /// there, so callers check that the file exists first, as GetInfo does.
    /// </summary>
    public FileInFormation(FileInfo fileInfo)
    {
        CreationTime = fileInfo.CreationTime;
        CreationTimeUtc = fileInfo.CreationTimeUtc;
        // Walks the full parent folder chain through DirectoryInformation.
        Directory = new DirectoryInformation(fileInfo.Directory);
        DirectoryName = fileInfo.DirectoryName;
        Exists = fileInfo.Exists;
        Extension = fileInfo.Extension;
        Fullname = fileInfo.FullName;
        IsReadOnly = fileInfo.IsReadOnly;
        LastAccessTime = fileInfo.LastAccessTime;
        LastAccessTimeUtc = fileInfo.LastAccessTimeUtc;
        LastWriteTime = fileInfo.LastWriteTime;
        LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
        Length = fileInfo.Length;
        Name = fileInfo.Name;
    }
}
