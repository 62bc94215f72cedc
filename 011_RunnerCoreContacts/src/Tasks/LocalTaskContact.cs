namespace Runner.Core.Contacts.Tasks
{
    /// <summary>
    /// Local Task Rpa Contact.
    /// </summary>
    public class LocalTaskContact : TaskContactBase
    {
        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public LocalTaskContact() : base()
        {
        }

        #endregion
    }
}
