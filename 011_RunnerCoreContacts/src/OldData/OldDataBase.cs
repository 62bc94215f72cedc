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
        /// Returns true, meaning changed, when the values differ; null and empty count as the same
        /// value. Otherwise it compares ordinally.
        /// </summary>
        protected static bool StringsAreNotEquals(string oldString, string newString)
        {
            if (string.Equals(oldString ?? string.Empty, newString ?? string.Empty))
            {
                return false;
            }

            return true;
        }
    }
}
