namespace Runner.Core.Contacts.OldData
{
    /// <summary>
    /// A snapshot of a contact's editable values: taken, compared with the contact, and written back.
    /// </summary>
    public interface IOldData
    {
        string DisplayName { get; }

        string Description { get; }

        /// <summary>
        /// Takes the snapshot.
        /// </summary>
        void CloneData(IContact contactDataToClone);

        /// <summary>
        /// True when the contact differs from the snapshot.
        /// </summary>
        bool CompareData(IContact contactDataToCompare);

        /// <summary>
        /// Writes the snapshot back into the contact.
        /// </summary>
        void RestoreContact(IContact contactToRestore);
    }
}
