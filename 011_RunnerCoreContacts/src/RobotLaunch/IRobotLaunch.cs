using System;

namespace Runner.Core.RobotLaunch
{
    /// <summary>
    /// One launch of a task's robot.
    /// </summary>
    public interface IRobotLaunch
    {
        DateTime StartDateTime { get; }

        /// <summary>
        /// The task's status when the launch ended: Complete, Failed or Canceled; Running while it runs.
        /// </summary>
        Statuses.TaskStatus Status { get; }
    }
}
