namespace Runner.Core.Contacts.Paths
{
    /// <summary>
    /// Paths of a local task. Its project file lies wherever the user chose it.
    /// </summary>
    public class LocalTaskContactPaths : ContactPaths
    {
    }
}
