namespace Runner.Core.RobotLaunch
{
    /// <summary>
    /// One launch of a task's robot (<see cref="Contacts.Tasks.ITaskContact.Launches"/>). The Runner's launcher,
    /// which starts the robot, is not in this repository, and nothing reads a launch yet.
    /// </summary>
    public interface IRobotLaunch
    {
    }
}
