namespace Runner.Core.Statuses
{
    /// <summary>
    /// The state of a task (set by <see cref="Contacts.Tasks.ITaskContact"/>'s Set*Status methods).
    /// </summary>
    public enum TaskStatus
    {
        Inactive,
        Ready,
        Waiting,
        Running,
        Complete,
        Failed,
        Canceled
    }
}
