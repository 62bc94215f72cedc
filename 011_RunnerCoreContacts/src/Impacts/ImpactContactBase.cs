/*
 * Holds the state shared by impact contacts. The Guid, display style, description and last-message
 * time are written to JSON; the change handler, paths, unread counters, master license and
 * history-loading info exist only at run time. SetNewLastMessageDateTime is the one path that both
 * stores the time and notifies LastMessageDateTimeChanged, and derived classes supply BuildPaths.
 */
using System;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;
using Newtonsoft.Json;

namespace Runner.Core.Contacts.Impacts
{
    /// <inheritdoc cref="IImpactContact"/>
    public abstract class ImpactContactBase : IImpactContact
    {
        /// <inheritdoc/>
        [JsonIgnore]
        public EventHandler<DateTime> LastMessageDateTimeChanged { get; set; }
        
        /// <inheritdoc/>
        [JsonIgnore]
        public IContactPaths Paths { get; set; }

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
        public string MasterLicense { get; set; }

        /// <summary>
        /// Starts as a fresh instance so readers never see null; only this class and derived
        /// classes can replace it.
        /// </summary>
        [JsonIgnore]
        public HistoryLoadingInfo HistoryLoadingInfo { get; protected set; } = new HistoryLoadingInfo();
        
        /// <inheritdoc/>
        public void SetNewLastMessageDateTime(DateTime newDateTime)
        {
            // Assigned before the event fires, so a handler that reads LastMessageDateTime sees
            // the new value; setting the property directly raises no event.
            LastMessageDateTime = newDateTime;
            LastMessageDateTimeChanged?.Invoke(this, LastMessageDateTime);
        }

        /// <inheritdoc/>
        public abstract void BuildPaths();
    }
}
