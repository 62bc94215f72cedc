using System;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts
{
    /// <summary>
    /// One entry of the Runner's contact list: a task, a Master connection, a Master-task impact or the Runner itself.
    /// </summary>
    public interface IContact
    {
        /// <summary>
        /// Raised by <see cref="SetNewLastMessageDateTime"/>.
        /// </summary>
        EventHandler<DateTime> LastMessageDateTimeChanged { get; set; }

        /// <summary>
        /// The contact's folders, built by <see cref="BuildPaths"/>.
        /// </summary>
        IContactPaths Paths { get; set; }

        Guid Guid { get; set; }

        DisplayStyle DisplayStyle { get; set; }

        string Description { get; set; }

        DateTime LastMessageDateTime { get; set; }

        bool HasUnreadMessages { get; set; }

        int UnreadMessagesCount { get; set; }

        HistoryLoadingInfo HistoryLoadingInfo { get; }

        /// <summary>
        /// Sets <see cref="LastMessageDateTime"/> and raises <see cref="LastMessageDateTimeChanged"/>.
        /// </summary>
        void SetNewLastMessageDateTime(DateTime newDateTime);

        /// <summary>
        /// Builds <see cref="Paths"/> for the contact.
        /// </summary>
        void BuildPaths();
    }
}
