/*
 * Serializable snapshot of a folder's DirectoryInfo values, built up its parent chain one
 * DirectoryInformation per level.
 */
using System;
using System.IO;

namespace Activities.Files;

[Serializable]
public class DirectoryInformation
{
    public DateTime CreationTime { get; set; }

    public DateTime CreationTimeUtc { get; set; }

    public bool Exists { get; set; }

    public string Extension { get; set; }

    public string Fullname { get; set; }

    public DateTime LastAccessTime { get; set; }

    public DateTime LastAccessTimeUtc { get; set; }

    public DateTime LastWriteTime { get; set; }

    public DateTime LastWriteTimeUtc { get; set; }

    public string Name { get; set; }

    public DirectoryInformation Parent { get; }

    public DirectoryInformation Root { get; }

    public DirectoryInformation(DirectoryInfo directoryInfo)
    {
        // A null argument leaves all properties at their defaults, Exists false; this ends the
        // parent chain above a root.
        if (directoryInfo == null)
            return;

        Name = directoryInfo.Name;
        Extension = directoryInfo.Extension;
        Fullname = directoryInfo.FullName;
        // For "C:\a" Parent is "C:\", whose Parent is that empty object, so Parent is never null
        // here.
        Parent = new DirectoryInformation(directoryInfo.Parent);
        CreationTime = directoryInfo.CreationTime;
        CreationTimeUtc = directoryInfo.CreationTimeUtc;
        Exists = directoryInfo.Exists;
        LastAccessTime = directoryInfo.LastAccessTime;
        LastAccessTimeUtc = directoryInfo.LastAccessTimeUtc;
        LastWriteTime = directoryInfo.LastWriteTime;
        LastWriteTimeUtc = directoryInfo.LastWriteTimeUtc;
        // Root stays null for a root folder, whose Parent is the empty object, and also when the
        // parent is not on disk.
        if (Parent.Exists)
        {
            Root = new DirectoryInformation(directoryInfo.Root);
        }
    }
}
