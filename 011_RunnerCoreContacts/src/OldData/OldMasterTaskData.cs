/*
 * Records a MasterTaskContact's display name, icon path, icon letters, project file name, history
 * flag and description so an edit can be compared against the starting state and undone. CloneData
 * captures the values, CompareData returns true when any of the six differs, and RestoreContact
 * copies them back onto the contact. The contact's master connection id, version, download time,
 * stored master names and rollback fields are not captured, so a restore leaves them as they are.
 * Arguments must be MasterTaskContact instances.
 */
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts.OldData
{
    /// <inheritdoc/>
    public sealed class OldMasterTaskData : OldDataBase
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
        /// Old icon letters, read from and written back to the contact's DisplayStyle.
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
        public OldMasterTaskData()
        {
        }

        #endregion

        #region public methods

        /// <inheritdoc/>
        public override void CloneData(IContact contactDataToClone)
        {
            // The cast requires a MasterTaskContact; other types and null produce a null contact.
            var contact = contactDataToClone as MasterTaskContact;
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
            var contact = contactDataToCompare as MasterTaskContact;
            // Returns at the first difference.
            if (StringsAreNotEquals(IconLetters, contact.DisplayStyle.IconLetters))
            {
                return true;
            }

            // Project file names go through the same helper, so a null stored name equals an empty
            // one on the contact.
            if (StringsAreNotEquals(ProjectFilename, contact.ProjectFilename))
            {
                return true;
            }

            // Compared by value; a toggled history flag alone is enough to report a change.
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

            // Only reached when none of the six fields differs.
            return false;
        }

        /// <inheritdoc/>
        public override void RestoreContact(IContact contactToRestore)
        {
            (contactToRestore as MasterTaskContact).ProjectFilename = ProjectFilename;
            // The project file name was restored through the cast above; the remaining fields
            // follow, with display values written into the existing DisplayStyle object.
            var masterTaskContact = contactToRestore as MasterTaskContact;
            masterTaskContact.DisplayStyle.DisplayName = DisplayName;
            masterTaskContact.WriteRobotStepsToHistory = WriteRobotStepsToHistory;
            masterTaskContact.DisplayStyle.IconPath = IconPath;
            masterTaskContact.DisplayStyle.IconLetters = IconLetters;
            masterTaskContact.Description = Description;
        }

        #endregion
    }
}
