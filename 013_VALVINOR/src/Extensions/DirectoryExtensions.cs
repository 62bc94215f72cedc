using System.IO.Abstractions;

namespace VALVINOR.Extensions;

public static class DirectoryExtensions
{
    /// <summary>
    /// The files under path (subfolders included) whose names match mask, newest first by last
    /// write time; at most limit of them when limit is given. A missing folder gives none.
    /// </summary>
    public static IEnumerable<string> GetLatestFilesWithMask(this IDirectory directory, string path, string mask = "*", int? limit = null)
    {
        if (!directory.Exists(path))
        {
            return Array.Empty<string>();
        }

        var files = directory.EnumerateFiles(path, mask, SearchOption.AllDirectories)
            .OrderByDescending(file => directory.FileSystem.File.GetLastWriteTimeUtc(file));

        return (limit is { } count ? files.Take(count) : files).ToList();
    }
}
