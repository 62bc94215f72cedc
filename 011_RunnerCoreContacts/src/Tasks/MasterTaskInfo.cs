/*
 * Carries a master task's data with no behaviour: the owning connection's id and name, the project
 * as raw bytes, its name, id, current version and download time.
 */
using System;

namespace Runner.Core.Contacts.Tasks
{
    /// <summary>
    /// Модель инфы о задаче мастера
    /// </summary>
    public class MasterTaskInfo
    {
        public Guid MasterConnectionContactId { get; set; }
        public byte[] Project { get; set; }
        public string ProjectName { get; set; }
        public string ProjectId { get; set; }
        public string ActualVersion { get; set; }
        public string MasterConnectionName { get; set; }
        public DateTime DownloadDateTime { get; set; }
    }
}
