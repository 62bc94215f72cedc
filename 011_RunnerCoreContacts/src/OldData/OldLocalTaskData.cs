/*
 * Snapshots the editable fields of a LocalTaskContact so edits can be detected and undone.
 * CloneData copies six values from the contact, CompareData later returns true as soon as any of
 * them differs from the contact, and RestoreContact writes the stored values back. CloneData must
 * run before the other two, since until then the strings are null and the flag is false. Every
 * method casts its argument to LocalTaskContact, so callers must pass that type.
 */
using Runner.Core.Contacts.Tasks;

namespace Runner.Core.Contacts.OldData
{
    /// <inheritdoc/>
    public sealed class OldLocalTaskData : OldDataBase
    {
        #region properties

        /// <inheritdoc/>
        public override string Description { get; protected set; }
        
        /// <inheritdoc/>
        public override string DisplayName { get; protected set; }

        /// <summary>
        /// Old icon path.
        /// </summary>
        public string IconPath { get; private set; }

        /// <summary>
        /// Old project file name.
        /// </summary>
        public string ProjectFilename { get; private set; }
        
        /// <summary>
        /// Old icon letters, taken from the contact's DisplayStyle rather than from the contact
        /// itself.
        /// </summary>
        public string IconLetters { get; private set; }

        /// <summary>
        /// Old flag to write Robot steps to the History.
        /// </summary>
        public bool WriteRobotStepsToHistory { get; private set; }

        #endregion

        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public OldLocalTaskData()
        {
        }

        #endregion

        #region public methods

        /// <inheritdoc/>
        public override void CloneData(IContact contactDataToClone)
        {
            // The argument must be a LocalTaskContact; for any other type, or null, the cast
            // leaves contact null.
            var contact = contactDataToClone as LocalTaskContact;
            DisplayName = contact.DisplayStyle.DisplayName;
            IconPath = contact.DisplayStyle.IconPath;
            ProjectFilename = contact.ProjectFilename;
            IconLetters = contact.DisplayStyle.IconLetters;
            WriteRobotStepsToHistory = contact.WriteRobotStepsToHistory;
            Description = contact.Description;
        }

        /// <inheritdoc/>
        public override bool CompareData(IContact contactDataToCompare)
        {
            var contact = contactDataToCompare as LocalTaskContact;
            // Stops at the first difference, so the check order affects only cost, not the result.
            if (StringsAreNotEquals(IconLetters, contact.DisplayStyle.IconLetters))
            {
                return true;
            }

            if (StringsAreNotEquals(ProjectFilename, contact.ProjectFilename))
            {
                return true;
            }

            // The flag is compared directly; the rule that null equals empty applies only to the
            // string fields.
            if (!WriteRobotStepsToHistory.Equals(contact.WriteRobotStepsToHistory))
            {
                return true;
            }

            if (StringsAreNotEquals(DisplayName, contact.DisplayStyle.DisplayName))
            {
                return true;
            }

            if (StringsAreNotEquals(IconPath, contact.DisplayStyle.IconPath))
            {
                return true;
            }

            if (StringsAreNotEquals(Description, contact.Description))
            {
                return true;
            }

            // Reached only when all six stored values match the contact, with null and empty
            // strings counted as equal.
            return false;
        }

        /// <inheritdoc/>
        public override void RestoreContact(IContact contactToRestore)
        {
            (contactToRestore as LocalTaskContact).ProjectFilename = ProjectFilename;
            // Values are written into the contact's existing DisplayStyle object rather than
            // replacing it, so anything else holding that DisplayStyle sees the restored name and
            // icon.
            var localTaskContact = contactToRestore as LocalTaskContact;
            localTaskContact.DisplayStyle.DisplayName = DisplayName;
            localTaskContact.WriteRobotStepsToHistory = WriteRobotStepsToHistory;
            localTaskContact.DisplayStyle.IconPath = IconPath;
            localTaskContact.DisplayStyle.IconLetters = IconLetters;
            localTaskContact.Description = Description;
        }

        #endregion
    }
}
