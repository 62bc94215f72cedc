namespace Runner.Core.Contacts.Paths
{
    /// <summary>
    /// The folders of one contact.
    /// </summary>
    public interface IContactPaths
    {
        /// <summary>
        /// The contact's folder: &lt;<see cref="ContactPaths.RootDirectory"/>&gt;/&lt;contact name&gt;.
        /// </summary>
        string ContactDirectory { get; }

        void BuildPaths(string contactName);
    }
}
