using System;
using Newtonsoft.Json;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts
{
    /// <inheritdoc cref="IContact"/>
    public abstract class ContactBase : IContact
    {
        /// <inheritdoc/>
        [JsonIgnore]
        public EventHandler<DateTime> LastMessageDateTimeChanged { get; set; }

        /// <inheritdoc/>
        [JsonIgnore]
        public IContactPaths Paths { get; set; } = new ContactPaths();

        /// <inheritdoc/>
        [JsonProperty]
        public Guid Guid { get; set; }

        /// <inheritdoc/>
        [JsonProperty]
        public DisplayStyle DisplayStyle { get; set; } = new DisplayStyle();

        /// <inheritdoc/>
        [JsonProperty]
        public string Description { get; set; } = string.Empty;

        /// <inheritdoc/>
        [JsonProperty]
        public DateTime LastMessageDateTime { get; set; }

        /// <inheritdoc/>
        [JsonIgnore]
        public bool HasUnreadMessages { get; set; }

        /// <inheritdoc/>
        [JsonIgnore]
        public int UnreadMessagesCount { get; set; }

        /// <inheritdoc/>
        [JsonIgnore]
        public HistoryLoadingInfo HistoryLoadingInfo { get; protected set; } = new HistoryLoadingInfo();

        /// <inheritdoc/>
        public void SetNewLastMessageDateTime(DateTime newDateTime)
        {
            LastMessageDateTime = newDateTime;
            LastMessageDateTimeChanged?.Invoke(this, LastMessageDateTime);
        }

        /// <summary>
        /// The contact's folder is named after its display name.
        /// </summary>
        public virtual void BuildPaths()
        {
            Paths.BuildPaths(DisplayStyle.DisplayName);
        }
    }
}
