using System;
using System.Collections.Generic;
using Runner.Core.RobotLaunch;

namespace Runner.Core.Contacts.Tasks
{
    /// <summary>
    /// A task: a project that the robot runs, with its status and its launches.
    /// </summary>
    public interface ITaskContact : IContact
    {
        /// <summary>
        /// Raised by every Set*Status method, with the new status.
        /// </summary>
        EventHandler<Statuses.TaskStatus> StatusChanged { get; set; }

        /// <summary>
        /// The robot's launches of this task.
        /// </summary>
        List<IRobotLaunch> Launches { get; set; }

        Statuses.TaskStatus Status { get; }

        bool WriteRobotStepsToHistory { get; set; }

        string ProjectFilename { get; set; }

        DateTime? NextLaunchDateTime { get; set; }

        DateTime? LastLaunchDateTime { get; set; }

        void SetCanceledStatus();

        void SetCompleteStatus();

        void SetFailedStatus();

        void SetInactiveStatus();

        void SetReadyStatus();

        void SetRunningStatus();

        void SetWaitingStatus();
    }
}
