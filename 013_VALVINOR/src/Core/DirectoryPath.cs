/*
 * Wraps a directory path string, with implicit conversions to and from string.
 */
namespace VALVINOR.Core
{
    /// <summary>
    /// Directory path
    /// </summary>
    public class DirectoryPath
    {
        public string Path { get; set; }

        public static implicit operator string(DirectoryPath directoryPath)
        {
            // A null wrapper or a null Path becomes an empty string, never null.
            return directoryPath?.Path ?? string.Empty;
        }

        public static implicit operator DirectoryPath(string stringPath)
        {
            return new DirectoryPath() { Path = stringPath };
        }
    }
}
