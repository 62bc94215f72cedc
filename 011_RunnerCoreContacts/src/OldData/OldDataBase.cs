using System;
using Runner.Core.Contacts.Impacts;

namespace Runner.Core.Contacts.OldData
{
    /// <inheritdoc/>
    public abstract class OldDataBase : IOldData
    {
        public abstract string DisplayName { get; protected set; }
        public abstract string Description { get; protected set; }
        public abstract void CloneData(IContact contactDataToClone);
        public abstract bool CompareData(IContact contactDataToCompare);
        public abstract void RestoreContact(IContact contactToRestore);

        /// <summary>
        /// Returns true, meaning changed, whenever the old value is null or empty, even if the new
        /// one is empty too. Otherwise it compares ordinally.
        /// </summary>
        protected static bool StringsAreNotEquals(string oldString, string newString)
        {
            if (!string.IsNullOrEmpty(oldString) && oldString.Equals(newString))
            {
                return false;
            }

            return true;
        }
    }
}
