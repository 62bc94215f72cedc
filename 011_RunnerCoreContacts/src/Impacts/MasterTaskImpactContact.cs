using Newtonsoft.Json;
using Runner.Core.Contacts.Paths;

namespace Runner.Core.Contacts.Impacts
{
    /// <summary>
    /// A Master task as a contact. Its display name defaults to the task's name on the Master.
    /// </summary>
    public class MasterTaskImpactContact : ImpactContactBase
    {
        public MasterTaskImpactContact()
        {
            Paths = new ContactPaths();
        }

        /// <summary>
        /// The task's name on the Master.
        /// </summary>
        [JsonProperty]
        public string TaskNameOnMaster { get; set; }

        /// <summary>
        /// The user chose the display name; otherwise it follows <see cref="TaskNameOnMaster"/>.
        /// </summary>
        [JsonProperty]
        public bool NameWasChangedByUser { get; set; }

        /// <inheritdoc/>
        public override void BuildPaths()
        {
            Paths.BuildPaths(DisplayStyle.DisplayName);
        }
    }
}
