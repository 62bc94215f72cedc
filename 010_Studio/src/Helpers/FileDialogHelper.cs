/*
 * Turns a filter such as "Images|*.png;*.jpg|All|*.*" into picker file types by reading parts as
 * name, patterns pairs. That example gives Images with *.png and *.jpg, then All with *.*.
 */
using System.Collections.Generic;
using Avalonia.Platform.Storage;

namespace Studio.Helpers;

internal static class FileDialogHelper
{
    internal static List<FilePickerFileType> ParseFilters(string filter)
    {
        var split = filter.Split('|');
        var fileTypes = new List<FilePickerFileType>(split.Length / 2);

        // Parts must pair up: an odd count, an empty filter included, indexes past the end and
        // throws.
        for (var i = 0; i < split.Length; i += 2)
        {
            var fileType = new FilePickerFileType(split[i])
            {
                Patterns = split[i + 1].Trim().Split(';')
            };
            fileTypes.Add(fileType);
        }

        return fileTypes;
    }
}
