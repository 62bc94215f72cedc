/*
 * Base for task contacts: it keeps a list of robot launches, a run status and the persisted
 * project and scheduling fields. Status changes only through the Set*Status methods, each of which
 * assigns the new value and then raises StatusChanged with it. Status, launches and the handler
 * are excluded from JSON, so they are never restored from saved data.
 */
using System;
using System.Collections.Generic;
using Runner.Core.Contacts.Paths;
using Newtonsoft.Json;
using Runner.Core.RobotLaunch;
using Runner.Core.Statuses;

namespace Runner.Core.Contacts.Tasks
{
    /// <summary>
    /// Project on the disk + Task in DB - class's basement.
    /// </summary>
    public class TaskContactBase : ContactBase, ITaskContact
    {
        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskContactBase()
        {
            // Created up front so callers can add launches without a null check.
            Launches = new List<IRobotLaunch>();
            // Default paths for local tasks; MasterTaskContact's constructor runs after this one
            // and replaces them.
            Paths = new LocalTaskContactPaths();
            
            HistoryLoadingInfo = new HistoryLoadingInfo();
        }

        #endregion

        #region properties

        /// <inheritdoc/>
        [JsonIgnore]
        public EventHandler<Statuses.TaskStatus> StatusChanged { get; set; }

        /// <inheritdoc/>
        [JsonIgnore]
        public List<IRobotLaunch> Launches { get; set; }

        /// <inheritdoc/>
        [JsonIgnore]
        public Statuses.TaskStatus Status { get; private set; }

        /// <inheritdoc/>
        [JsonProperty]
        public bool WriteRobotStepsToHistory { get; set; }

        /// <inheritdoc/>
        [JsonProperty]
        public string ProjectFilename { get; set; }

        /// <inheritdoc/>
        [JsonProperty]
        public DateTime? NextLaunchDateTime { get; set; }

        /// <inheritdoc/>
        [JsonProperty]
        public DateTime? LastLaunchDateTime { get; set; }

        #endregion

        #region public methods

        /// <inheritdoc/>
        public void SetCanceledStatus()
        {
            // Assigned before raising the event so handlers reading Status see the new value; the
            // event fires even when the status was already Canceled.
            Status = Statuses.TaskStatus.Canceled;
            StatusChanged?.Invoke(this, Status);
        }

        /// <inheritdoc/>
        public void SetCompleteStatus()
        {
            Status = Statuses.TaskStatus.Complete;
            // Same pattern as the other setters: there is no transition check, so any status can
            // follow any other.
            StatusChanged?.Invoke(this, Status);
        }

        /// <inheritdoc/>
        public void SetFailedStatus()
        {
            Status = Statuses.TaskStatus.Failed;
            StatusChanged?.Invoke(this, Status);
        }

        /// <inheritdoc/>
        public void SetInactiveStatus()
        {
            Status = Statuses.TaskStatus.Inactive;
            StatusChanged?.Invoke(this, Status);
        }

        /// <inheritdoc/>
        public void SetReadyStatus()
        {
            Status = Statuses.TaskStatus.Ready;
            StatusChanged?.Invoke(this, Status);
        }

        /// <inheritdoc/>
        public void SetRunningStatus()
        {
            Status = Statuses.TaskStatus.Running;
            StatusChanged?.Invoke(this, Status);
        }

        /// <inheritdoc/>
        public void SetWaitingStatus()
        {
            Status = Statuses.TaskStatus.Waiting;
            StatusChanged?.Invoke(this, Status);
        }

        #endregion
    }
}
