/*
 * Finds extended activity DLLs: walks up from a file's folder to the nearest "Dependencies"
 * subfolder and keeps only rooted .dll paths that contain that folder name.
 */
using VALVINOR.Core;
using VALVINOR.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace VALVINOR.Core
{
    public static class ExtendedActivitiesPathManager
    {
        public static string ExtendedPathActivities { get; } = "Dependencies";

        private static string ActivitiPathExtension { get; } = ".dll";

        public static List<string> GetAllExtendedActivitiesForPath(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            string t_path = Path.GetDirectoryName(path);
            // Moves toward the root: for a file at /a/b/flow it checks /a/b, then /a, then /, and
            // stops when GetDirectoryName returns null or empty; missing folders are passed over.
            while (!string.IsNullOrEmpty(t_path))
            {
                if (!Directory.Exists(t_path))
                {
                    t_path = Path.GetDirectoryName(t_path);
                    continue;
                }

                foreach (var item in Directory.GetDirectories(t_path, ExtendedPathActivities, SearchOption.TopDirectoryOnly).Where(x => x.EndsWith(ExtendedPathActivities, StringComparison.OrdinalIgnoreCase)))
                {
                    // The first "Dependencies" folder found ends the search, even if it holds no
                    // DLL; only its top-level files are listed.
                    return SelectExtendedActivitiesForPath(Directory.GetFiles(item));
                }

                t_path = Path.GetDirectoryName(t_path);
            }

            return new List<string>();
        }

        public static List<string> SelectExtendedActivitiesForPath(IEnumerable<string> paths)
        {
            var res = new List<string>();

            foreach (var file in paths)
            {
                // Relative paths are dropped; the input's order and any duplicates are kept.
                if (!Path.IsPathRooted(file))
                    continue;
                // Case-insensitive substring test anywhere in the path, not only the folder name.
                if (file.IndexOf(ExtendedPathActivities, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                if (!file.EndsWith(ActivitiPathExtension, StringComparison.OrdinalIgnoreCase))
                    continue;

                res.Add(file);
            }

            return res;
        }
    }
}
