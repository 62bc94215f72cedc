/*
 * Keeps a copy of a MasterConnectionContact's address, login, password hash, auto-connect flag,
 * display name and description so later edits can be spotted and rolled back. CloneData fills the
 * copy, CompareData returns true at the first field that no longer matches the contact, and
 * RestoreContact puts the stored values back. Each method casts its argument to
 * MasterConnectionContact, and CloneData has to be called first for the comparison or restore to
 * mean anything.
 */
using System;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts.OldData
{
    /// <inheritdoc/>
    public sealed class OldMasterConnectionData : OldDataBase
    {
        #region properties
        
        /// <inheritdoc/>
        public override string Description { get; protected set; }
        
        /// <inheritdoc/>
        public override string DisplayName { get; protected set; }

        /// <summary>
        /// Master connection's address.
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Master connection's login.
        /// </summary>
        public string Login { get; private set; }

        /// <summary>
        /// Master connection's password's hash.
        /// </summary>
        public byte[] PasswordHash { get; private set; }

        /// <summary>
        /// Old auto connection state.
        /// </summary>
        public bool AutoConnect { get; private set; }

        #endregion

        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public OldMasterConnectionData()
        {
        }

        #endregion

        #region public methods

        /// <inheritdoc/>
        public override void CloneData(IContact contactDataToClone)
        {
            // Only MasterConnectionContact is accepted; for any other type or null the cast yields
            // null.
            var contact = contactDataToClone as MasterConnectionContact;
            DisplayName = contact.DisplayStyle.DisplayName;
            Address = contact.Address;
            Login = contact.Login;
            PasswordHash = contact.PasswordHash;
            AutoConnect = contact.AutoConnect;
            Description = contact.Description;
        }

        /// <inheritdoc/>
        public override bool CompareData(IContact contactDataToCompare)
        {
            var contact = contactDataToCompare as MasterConnectionContact;
            // Checks run from login to description, and once one field differs the later ones are
            // not looked at.
            if (StringsAreNotEquals(Login, contact.Login))
            {
                return true;
            }

            if (!PasswordHash.Equals(contact.PasswordHash))
            {
                return true;
            }

            if (!AutoConnect.Equals(contact.AutoConnect))
            {
                return true;
            }

            // Display name lives on DisplayStyle, not on the contact itself, matching where
            // CloneData read it from.
            if (StringsAreNotEquals(DisplayName, contact.DisplayStyle.DisplayName))
            {
                return true;
            }

            if (StringsAreNotEquals(Address, contact.Address))
            {
                return true;
            }

            if (StringsAreNotEquals(Description, contact.Description))
            {
                return true;
            }

            // False only when every check above passed, so the contact counts as unchanged since
            // CloneData.
            return false;
        }

        /// <inheritdoc/>
        public override void RestoreContact(IContact contactToRestore)
        {
            (contactToRestore as MasterConnectionContact).Address = Address;
            (contactToRestore as MasterConnectionContact).Login = Login;
            (contactToRestore as MasterConnectionContact).PasswordHash = PasswordHash;
            (contactToRestore as MasterConnectionContact).AutoConnect = AutoConnect;
            // Display name is written into the contact's current DisplayStyle instance instead of
            // replacing it, after the four connection fields above have been restored.
            var masterConnectionContact = contactToRestore as MasterConnectionContact;
            masterConnectionContact.DisplayStyle.DisplayName = DisplayName;
            masterConnectionContact.Description = Description;
        }

        #endregion
    }
}
