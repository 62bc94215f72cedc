namespace Runner.Core.Contacts.Connections
{
    /// <summary>
    /// A connection to a server, shown as a contact.
    /// </summary>
    public interface IConnectionContact : IContact
    {
        string Address { get; set; }

        string Login { get; set; }

        /// <summary>
        /// The password, encrypted (MasterPasswordEncryption).
        /// </summary>
        byte[] PasswordHash { get; set; }

        /// <summary>
        /// Connect when the Runner starts.
        /// </summary>
        bool AutoConnect { get; set; }
    }
}
