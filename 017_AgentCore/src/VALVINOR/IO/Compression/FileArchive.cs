using System;
using System.IO;
using System.IO.Compression;

namespace VALVINOR.IO.Compression
{
    /// <summary>
    /// A zip archive read from a stream. Extraction refuses an entry that would land outside the
    /// target folder (such as "../x") with an IOException.
    /// </summary>
    public sealed class FileArchive : IDisposable
    {
        private readonly ZipArchive _archive;

        public FileArchive(Stream stream, bool leaveOpen)
        {
            _archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen);
        }

        public void ExtractToDirectory(string destinationDirectoryName, bool overwriteFiles)
        {
            _archive.ExtractToDirectory(destinationDirectoryName, overwriteFiles);
        }

        public void Dispose() => _archive.Dispose();
    }
}
