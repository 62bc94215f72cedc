using System;
using System.IO;

namespace Runner.Core.Contacts.Paths
{
    /// <inheritdoc/>
    public class ContactPaths : IContactPaths
    {
        /// <summary>
        /// The folder that holds every contact's folder. The program sets it before it builds paths.
        /// </summary>
        public static string RootDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Runner");

        /// <inheritdoc/>
        public string ContactDirectory { get; private set; }

        /// <inheritdoc/>
        public void BuildPaths(string contactName)
        {
            ContactDirectory = Path.Combine(RootDirectory, contactName);
        }
    }
}
