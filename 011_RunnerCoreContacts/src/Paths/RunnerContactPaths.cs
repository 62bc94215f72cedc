namespace Runner.Core.Contacts.Paths
{
    /// <summary>
    /// Paths of the Runner's own contact.
    /// </summary>
    public class RunnerContactPaths : ContactPaths
    {
    }
}
