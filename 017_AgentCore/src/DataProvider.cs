/*
 * Extracts a script archive, given as bytes, into a fresh randomly named folder under a per-user
 * temp root and returns the path of the entry file inside it. Every call first empties the temp
 * root, so only the latest extraction survives. A feature flag picks one of two routes: extract
 * straight from memory, or write the bytes to a .zip file beside the folder and extract from that
 * file. The entry point is resolved against the extracted folder and rejected if it points outside
 * it.
 */
using VALVINOR.IO.Compression;
using System;
using System.IO;
using System.IO.Compression;
using CodeContractor.FeatureManagement;
using EVVIVIO.FeatureFlags;
using Agent.Logging;

namespace Agent.Core
{
    public static class DataProvider
    {
        /// <summary>
        /// Shared root for all extractions; it is created on demand and wiped at the start of each
        /// PrepareData call.
        /// </summary>
        private static readonly string AgentTempPath
            = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "EVVIVIO", "EVVIVIO Agent", "tmp");

        /// <summary>
        /// entryFilePath is the extraction folder joined with entryPoint as given, not the
        /// normalized full path used for the containment check.
        /// </summary>
        public static void PrepareData(byte[] archiveFile, string entryPoint, out string entryFilePath)
        {
            AgentLogger.Debug(Properties.Resources.DataProvider_StartPreparingData_Message);

            if (!Directory.Exists(AgentTempPath))
            {
                Directory.CreateDirectory(AgentTempPath);
            }

            // Removes whatever earlier calls left behind, including earlier extraction folders and
            // .zip copies, before the new archive is unpacked.
            ClearDirectory();

            string directory;
            if (RpaFeatureManager.Default.IsEnabled(Features.CompressTool_Offline1031))
            {
                using (var archiveMemoryFile = new MemoryStream(archiveFile))
                using (var archive = new FileArchive(archiveMemoryFile, false))
                {
                    // The suffix is the first four hex characters of a new GUID, giving a name
                    // like "TemporaryName3f2a".
                    directory = Path.Combine(AgentTempPath, "TemporaryName" + Guid.NewGuid().ToString().Substring(0, 4));
                    archive.ExtractToDirectory(directory, false);
                }
            }
            else
            {
                string path;

                // Draws new four-character suffixes until neither the .zip path nor the matching
                // folder exists; both share the same name, e.g. "TemporaryName3f2a.zip" and
                // "TemporaryName3f2a".
                do
                {
                    path = Path.Combine(AgentTempPath, "TemporaryName" + Guid.NewGuid().ToString().Substring(0, 4) + ".zip");
                    directory = Path.Combine(AgentTempPath, Path.GetFileNameWithoutExtension(path));
                }
                while (File.Exists(path) || Directory.Exists(directory));

                // This .zip copy is not deleted here; it stays until the next call clears the temp
                // root.
                File.WriteAllBytes(path, archiveFile);

                Directory.CreateDirectory(directory);

                using (var fileStream = File.OpenRead(path))
                using (var archive = new FileArchive(fileStream, false))
                    archive.ExtractToDirectory(directory, false);
            }
            
            AgentLogger.Debug(Properties.Resources.DataProvider_ZIPFilesExtracted_Message);

            // A trailing separator is added so a prefix match cannot accept a sibling folder:
            // "…\TemporaryNameab12x\f" does not start with "…\TemporaryNameab12\". An entryPoint
            // such as "..\run.ps1" resolves to the temp root itself and is rejected. The
            // comparison ignores case.
            var fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            var fullEntryPath = Path.GetFullPath(Path.Combine(directory, entryPoint));
            if (!fullEntryPath.StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Entry point must be located inside the script archive.", nameof(entryPoint));
            }

            entryFilePath = Path.Combine(directory, entryPoint);

            AgentLogger.Debug(Properties.Resources.DataProvider_EndPrepareData_Message);
        }

        /// <summary>
        /// Deletes every file, then every subfolder recursively, at the top of the temp root. Each
        /// failure is logged as a warning and skipped, so a locked leftover does not stop
        /// preparation.
        /// </summary>
        private static void ClearDirectory()
        {
            var dir = new DirectoryInfo(AgentTempPath);
            foreach (var file in dir.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    AgentLogger.Warning(string.Format(Properties.Resources.DataProvider_DeleteFiles_ErrorMessage, file, Environment.NewLine, ex));
                }
            }

            foreach (var directory in dir.GetDirectories())
            {
                try
                {
                    directory.Delete(true);
                }
                catch (Exception ex)
                {
                    AgentLogger.Warning(string.Format(Properties.Resources.DataProvider_DeleteDirectory_ErrorMessage, directory, Environment.NewLine, ex));
                }
            }
        }
    }
}
