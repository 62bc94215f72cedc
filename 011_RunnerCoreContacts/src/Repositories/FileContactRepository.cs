using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Tasks;

namespace Runner.Core.Contacts.Repositories
{
    /// <summary>
    /// Contacts stored as one JSON file each, &lt;folder&gt;/&lt;guid&gt;.json. The contacts' own folders
    /// (<see cref="ContactPaths"/>) lie in the same folder.
    /// </summary>
    public class FileContactRepository : IContactRepository
    {
        private static readonly JsonSerializerSettings JsonSettings = new() { TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented };
        private readonly string _folder;
        private readonly List<IContact> _contacts = new();

        /// <summary>
        /// Loads the contacts stored in <paramref name="folder"/>, which also becomes
        /// <see cref="ContactPaths.RootDirectory"/>.
        /// </summary>
        public FileContactRepository(string folder)
        {
            _folder = folder;
            ContactPaths.RootDirectory = folder;
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(folder, "*.json"))
            {
                var contact = JsonConvert.DeserializeObject<IContact>(File.ReadAllText(file), JsonSettings);
                contact.BuildPaths();
                _contacts.Add(contact);
            }
        }

        public IReadOnlyList<IContact> Contacts => _contacts;

        /// <inheritdoc/>
        public List<string> GetContactDisplayNames()
        {
            return _contacts.Select(x => x.DisplayStyle.DisplayName).ToList();
        }

        /// <summary>
        /// Writes the contact's file. A contact renamed since its paths were built has its folder moved to the
        /// new name (a Master task's project and rollback files with it).
        /// </summary>
        public void Save(IContact contact)
        {
            if (contact.Guid == Guid.Empty)
            {
                contact.Guid = Guid.NewGuid();
            }

            var oldDirectory = contact.Paths.ContactDirectory;
            contact.BuildPaths();
            var newDirectory = contact.Paths.ContactDirectory;
            if (oldDirectory != null && oldDirectory != newDirectory && Directory.Exists(oldDirectory))
            {
                Directory.Move(oldDirectory, newDirectory);
                if (contact is MasterTaskContact task && task.RollbackProjectFilename?.StartsWith(oldDirectory) == true)
                {
                    task.RollbackProjectFilename = newDirectory + task.RollbackProjectFilename[oldDirectory.Length..];
                }
            }

            File.WriteAllText(Path.Combine(_folder, $"{contact.Guid}.json"), JsonConvert.SerializeObject(contact, typeof(IContact), JsonSettings));
            if (!_contacts.Contains(contact))
            {
                _contacts.Add(contact);
            }
        }
    }
}
