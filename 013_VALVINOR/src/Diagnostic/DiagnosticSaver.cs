/*
 * Packs files from queued source directories into one new zip archive at SavesPath. AddDirectory
 * only records a source directory, an optional folder inside the archive, a file mask and an
 * optional limit, and nothing is read until SaveAsZip. SaveAsZip walks the records in the order
 * they were added and gets each record's files from GetLatestFilesWithMask with that mask and
 * limit. It then adds each file to the archive under its path relative to the source. Only that
 * file lookup goes through IFileSystem; the archive and the files are opened on the real disk.
 */
using VALVINOR.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;

namespace VALVINOR.Diagnostic
{
    public sealed class DiagnosticSaver
    {
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Filled by AddDirectory and read by every SaveAsZip call; nothing removes entries.
        /// </summary>
        private readonly List<DirectoryRecordDetails> _records = new();

        public DiagnosticSaver(string savePath, IFileSystem fileSystem)
        {
            ArgumentException.ThrowIfNullOrEmpty(savePath);
            ArgumentNullException.ThrowIfNull(fileSystem);
            
            SavesPath = savePath;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Uses the real disk for the file lookup as well.
        /// </summary>
        public DiagnosticSaver(string savePath):this(savePath, new FileSystem())
        {}

        public string SavesPath { get; init; }
        
        public void AddDirectory(string directory,
            string destination = "",
            string mask = "*",
            int? limit = null)
        {
            // Only the source is checked here; an empty destination puts entries at the archive
            // root.
            ArgumentException.ThrowIfNullOrEmpty(directory);
            
            _records.Add(new DirectoryRecordDetails(directory, destination, mask, limit));
        }

        /// <summary>
        /// ZipArchiveMode.Create opens the target as a new file, so an existing file at SavesPath
        /// makes this throw before any entry is written.
        /// </summary>
        public void SaveAsZip()
        {
            using ZipArchive archive = ZipFile.Open(SavesPath, ZipArchiveMode.Create);
            foreach (DirectoryRecordDetails record in _records)
            {
                IDictionary<string, string> fileEntryMap = CreateFileEntryMap(record);
                foreach (KeyValuePair<string, string> entryPair in fileEntryMap)
                {
                    // A file that cannot be added, for example one locked or deleted since it was
                    // listed, is skipped so the remaining entries are still written.
                    try
                    {
                        archive.CreateEntryFromFile(entryPair.Key, entryPair.Value);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private IDictionary<string, string> CreateFileEntryMap(DirectoryRecordDetails record)
        {
            ArgumentNullException.ThrowIfNull(record);

            var map = new Dictionary<string, string>();

            IEnumerable<string> latestFilesWithMask = _fileSystem.Directory.GetLatestFilesWithMask(
                record.SourceDirectory,
                record.Mask,
                record.Limit);

            foreach (string file in latestFilesWithMask)
            {
                // Example: source "/var/log" and file "/var/log/app/a.log" give "app/a.log"; with
                // destination "logs" the entry becomes "logs/app/a.log", using the platform
                // separator.
                var relativepath = Path.GetRelativePath(record.SourceDirectory, file);
                // A whitespace-only destination is treated like none.
                if (!string.IsNullOrWhiteSpace(record.DestinationDirectory))
                {
                    relativepath = Path.Combine(record.DestinationDirectory, relativepath);
                }
                map.Add(file, relativepath);
            }

            return map;
        }
        
        private class DirectoryRecordDetails
        {
            public DirectoryRecordDetails(
                string sourceDirectory, 
                string destinationDirectory, 
                string mask = "*", 
                int? limit = null)
            {
                // The destination, mask and limit may be null.
                SourceDirectory = sourceDirectory ?? throw new ArgumentNullException(nameof(sourceDirectory));
                DestinationDirectory = destinationDirectory;
                Mask = mask;
                Limit = limit;
            }

            public string SourceDirectory { get; }
            public string DestinationDirectory { get; }
            public string Mask { get; }
            public int? Limit { get; }
        }
    }
}
