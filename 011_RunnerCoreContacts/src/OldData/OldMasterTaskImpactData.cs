/*
 * Stores a MasterTaskImpactContact's display name, description, icon path and icon letters for
 * change detection and undo. Unlike the other snapshots, each method checks the argument's type
 * and throws ArgumentOutOfRangeException when it is not a MasterTaskImpactContact, null included.
 * CloneData has to run before CompareData or RestoreContact.
 */
using System;
using Runner.Core.Contacts.Impacts;
using Newtonsoft.Json;

namespace Runner.Core.Contacts.OldData
{
    /// <inheritdoc/>
    public sealed class OldMasterTaskImpactData : OldDataBase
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
        /// Old icon letters from the contact's DisplayStyle.
        /// </summary>
        public string IconLetters { get; private set; }

        #endregion

        #region public methods

        /// <inheritdoc/>
        public override void CloneData(IContact contactDataToClone)
        {
            // The throw expression also fires for a null argument, because as returns null for it.
            var contact = contactDataToClone as MasterTaskImpactContact 
                ?? throw new ArgumentOutOfRangeException("contactDataToClone");
            DisplayName = contact.DisplayStyle.DisplayName;
            Description = contact.Description;
            IconPath = contact.DisplayStyle.IconPath;
            IconLetters = contact.DisplayStyle.IconLetters;
        }

        /// <inheritdoc/>
        public override bool CompareData(IContact contactDataToCompare)
        {
            var contact = contactDataToCompare as MasterTaskImpactContact 
                ?? throw new ArgumentOutOfRangeException("contactDataToCompare");
            
            // Returns at the first difference.
            if (StringsAreNotEquals(DisplayName, contact.DisplayStyle.DisplayName))
            {
                return true;
            }
            
            if (StringsAreNotEquals(Description, contact.Description))
            {
                return true;
            }

            if (StringsAreNotEquals(IconPath, contact.DisplayStyle.IconPath))
            {
                return true;
            }

            if (StringsAreNotEquals(IconLetters, contact.DisplayStyle.IconLetters))
            {
                return true;
            }

            // False means all four values still match, with null and empty strings treated as
            // equal.
            return false;
        }

        /// <inheritdoc/>
        public override void RestoreContact(IContact contactToRestore)
        {
            var masterTaskImpactContact = contactToRestore as MasterTaskImpactContact;
            // The type check comes after the cast but before any write, so a wrong type leaves the
            // contact untouched.
            if (contactToRestore is not MasterTaskImpactContact)
            {
                throw new ArgumentOutOfRangeException("contactToRestore");
            }

            masterTaskImpactContact.DisplayStyle.DisplayName = DisplayName;
            // A null stored description throws NotSupportedException, and the display name set on
            // the line above stays written when that happens.
            masterTaskImpactContact.Description = Description ?? throw new NotSupportedException();
            masterTaskImpactContact.DisplayStyle.IconPath = IconPath;
            masterTaskImpactContact.DisplayStyle.IconLetters = IconLetters;
        }

        #endregion        
    }
}
