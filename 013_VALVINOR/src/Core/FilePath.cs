/*
 * Wraps a file path that is checked for invalid characters when created. It compares paths
 * ignoring case on Windows and case-sensitively elsewhere, and converts implicitly to and from
 * string.
 */
using System;
using System.IO;

namespace VALVINOR.Core
{
    /// <summary>
    /// File path
    /// </summary>
    public sealed class FilePath : IEquatable<FilePath>
    {
        private readonly string _initialFilepath;

        public FilePath(string filepath)
        {
            // Only the last path segment is checked against invalid file-name characters, and the
            // directory part against invalid path characters.
            if (Path.GetFileName(filepath.AsSpan()).IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
            {
                throw new ArgumentException("Filename is not valid");
            }

            if (Path.GetDirectoryName(filepath.AsSpan()).IndexOfAny(Path.GetInvalidPathChars()) > -1)
            {
                throw new ArgumentException("Directory name is not valid");
            }

            _initialFilepath = filepath;
        }

        public bool Equals(FilePath other)
        {
            if (other == null)
            {
                return false;
            }

            // Equals and GetHashCode pick the same OS-dependent, culture-aware comparison, so
            // equal paths hash alike. Paths are compared exactly as written, so "a/b" and "a\b"
            // differ.
            return OperatingSystem.IsWindows()
                ? _initialFilepath.Equals(other._initialFilepath, StringComparison.CurrentCultureIgnoreCase)
                : _initialFilepath.Equals(other._initialFilepath, StringComparison.CurrentCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is FilePath filePath && Equals(filePath);
        }

        public override int GetHashCode()
        {
            return OperatingSystem.IsWindows()
                ? _initialFilepath.GetHashCode(StringComparison.CurrentCultureIgnoreCase)
                : _initialFilepath.GetHashCode(StringComparison.CurrentCulture);
        }

        public override string ToString()
        {
            return _initialFilepath;
        }

        public string InitialFilePath => _initialFilepath;

        public static implicit operator string(FilePath filePath)
        {
            return filePath?.InitialFilePath ?? string.Empty;
        }

        public static implicit operator FilePath(string stringPath)
        {
            // Converting from a string runs the constructor, so an invalid name throws
            // ArgumentException at the point of conversion.
            return new FilePath(stringPath);
        }
    }
}
