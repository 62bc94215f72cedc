using System.Collections.Generic;

namespace Runner.Core.Contacts
{
    public static class ContactHelper
    {
        /// <summary>
        /// Folder name of the Runner's own contact.
        /// </summary>
        public static readonly string runnerName = "Runner";

        /// <summary>
        /// The display name a contact gets from its task's name. With <paramref name="makeUnique"/> the first of
        /// "name", "name (2)", "name (3)", ... that no contact in <paramref name="displayNames"/> holds; without it
        /// the name itself.
        /// </summary>
        public static string GetDefaultUniqueDisplayName(string name, List<string> displayNames, bool makeUnique)
        {
            if (!makeUnique)
            {
                return name;
            }

            var uniqueName = name;
            for (int i = 2; displayNames.Contains(uniqueName); i++)
            {
                uniqueName = $"{name} ({i})";
            }

            return uniqueName;
        }
    }
}
