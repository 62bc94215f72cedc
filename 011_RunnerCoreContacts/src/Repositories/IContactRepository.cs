using System.Collections.Generic;

namespace Runner.Core.Contacts.Repositories
{
    /// <summary>
    /// The Runner's stored contacts.
    /// </summary>
    public interface IContactRepository
    {
        /// <summary>
        /// The display names of all stored contacts.
        /// </summary>
        List<string> GetContactDisplayNames();
    }
}
