using System;
using Newtonsoft.Json;
using Runner.Core.Contacts.Paths;

namespace Runner.Core.Contacts.Tasks
{
    /// <summary>
    /// Master Task Rpa Contact.
    /// </summary>
    public class MasterTaskContact : TaskContactBase
    {
        #region properties

        /// <summary>
        /// Master Connection contact's id.
        /// </summary>
        [JsonProperty] public Guid MasterConnectionGuid { get; set; }

        /// <summary>
        /// Actual version of Master Task.
        /// </summary>
        [JsonProperty] public string Version { get; set; }

        /// <summary>
        /// This and the stored connection and project fields below are serialised with the task.
        /// Nothing in this class sets them.
        /// </summary>
        [JsonProperty] public DateTime DownloadDateTime { get; set; }

        [JsonProperty] public string StoredMasterConnectionName { get; set; }

        [JsonProperty] public string StoredMasterProjectId { get; set; }

        [JsonProperty] public string StoredMasterProjectName { get; set; }
        
        /// <summary>
        /// Main goal is, if MasterTask has been updated on the Runner, project is broken, Task will automatically rollback helping this property.
        /// </summary>
        [JsonProperty] public string RollbackProjectFilename { get; set; }
        
        /// <summary>
        /// Main goal is, if MasterTask has been updated on the Runner, project is broken, Task will automatically rollback helping this property.
        /// </summary>
        [JsonProperty] public string RollbackProjectVersion { get; set; }

        #endregion

        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public MasterTaskContact() : base()
        {
            // Runs after the base constructor and replaces the LocalTaskContactPaths it assigned.
            // Without it, a master task would keep local-task paths.
            Paths = new MasterTaskContactPaths();
        }

        #endregion
    }
}
