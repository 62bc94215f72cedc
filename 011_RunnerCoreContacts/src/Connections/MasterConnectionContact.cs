using Newtonsoft.Json;

namespace Runner.Core.Contacts.Connections
{
    /// <summary>
    /// A connection to a Master server.
    /// </summary>
    public class MasterConnectionContact : ContactBase, IConnectionContact
    {
        /// <inheritdoc/>
        [JsonProperty]
        public string Address { get; set; }

        /// <inheritdoc/>
        [JsonProperty]
        public string Login { get; set; }

        /// <inheritdoc/>
        [JsonProperty]
        public byte[] PasswordHash { get; set; }

        /// <inheritdoc/>
        [JsonProperty]
        public bool AutoConnect { get; set; }
    }
}
