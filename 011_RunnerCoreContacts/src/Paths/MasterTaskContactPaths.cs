using System.IO;

namespace Runner.Core.Contacts.Paths
{
    /// <summary>
    /// Paths of a Master task: the downloaded project lies in &lt;contact&gt;/Project, the previous version in
    /// &lt;contact&gt;/Rollback.
    /// </summary>
    public class MasterTaskContactPaths : ContactPaths
    {
        public string ProjectDirectory => Path.Combine(ContactDirectory, "Project");

        public string RollbackDirectory => Path.Combine(ContactDirectory, "Rollback");
    }
}
