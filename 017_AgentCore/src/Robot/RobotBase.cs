using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;
using Agent.Core.EventArgs;
using Agent.Core.Robot.Logging;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Agent.Core.RDP;
using Agent.Properties;
using Agent.Rdp;
using ObsaNex.Helpers;

namespace Agent.Core.Robot
{
    /// <summary>
    /// Base for robots. Per-run result and error state is cleared before each start, and script
    /// output lines are turned into log events.
    /// </summary>
    public abstract class RobotBase : IRobot
    {
        public event EventHandler<DataReceivedEventArgs> OnStart;
        public event EventHandler<DataReceivedEventArgs> OnFinish;
        public event EventHandler<DataReceivedEventArgs> OnStop;
        public event EventHandler<DataReceivedEventArgs> OnRobotException;
        public event EventHandler<LogRobotEventArgs> OnConnectionLog;
        public event EventHandler<LogRobotEventArgs> OnLocalLog;

        /// <summary>
        /// Set only from a "------End_params" output line. It stays empty from start until such a
        /// line arrives.
        /// </summary>
        public string RobotScriptParamsResultJson { get; private set; } = string.Empty;

        private protected string ErrorMessage { get; private set; } = string.Empty;

        public abstract Version MasterVersion { get; set; }

        public abstract bool IsBusy { get; }

        public abstract bool HaveLocalLicense { get; }

        public Task StartAsync(byte[] robot, string entryPoint, string parameters, bool isDetailLog = true)
        {
            RobotScriptParamsResultJson = string.Empty;
            ErrorMessage = string.Empty;
            return StartCoreAsync(robot, entryPoint, parameters, isDetailLog);
        }

        public Task StartAsync(string pathScriptFile, string entryPoint, string parameters, bool isDetailLog = true)
        {
            RobotScriptParamsResultJson = string.Empty;
            ErrorMessage = string.Empty;
            return StartCoreAsync(pathScriptFile, entryPoint, parameters, isDetailLog);
        }

        public abstract Task StopAsync(bool withEvent = true);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public abstract void SetCompetitiveLicense(string licString);

        public abstract void SetMasterVersion(Version version);



        protected abstract Task StartCoreAsync(byte[] archiveFile, string entryPoint, string parameters, bool isDetailLog = true);

        protected abstract Task StartCoreAsync(string pathScriptFile, string entryPoint, string parameters, bool isDetailLog = true);

        /// <summary>
        /// Call TreadEvents for OnStart
        /// </summary>
        protected virtual void OnStartEvent(DataReceivedEventArgs args = null)
        {
            OnStart?.Invoke(this, args);
        }

        /// <summary>
        /// Call TreadEvents for OnFinish
        /// </summary>
        protected virtual void OnFinishEvent(DataReceivedEventArgs args = null)
        {
            OnFinish?.Invoke(this, args);
        }

        /// <summary>
        /// Call TreadEvents for OnStop
        /// </summary>
        protected virtual void OnStopEvent(DataReceivedEventArgs args = null)
        {
            OnStop?.Invoke(this, args);
        }

        protected virtual void OnRobotExceptionEvent(DataReceivedEventArgs args = null)
        {
            OnRobotException?.Invoke(this, args);
        }

        protected virtual void OnConnectionLogEvent(LogRobotEventArgs args)
        {
            OnConnectionLog?.Invoke(this, args);
        }

        protected virtual void OnLocalLogEvent(LogRobotEventArgs args)
        {
            OnLocalLog?.Invoke(this, args);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        private protected void LogOutputData(string data)
        {
            if (data == null)
            {
                return;
            }
            try
            {
                // The expected layout is "<date> <time> <level> <message words>", split on single
                // spaces.
                var tokens = data.Split(' ');

                if (tokens.ElementAt(0) == "------End_params")
                {
                    // Rejoining with single spaces restores the JSON exactly, because consecutive
                    // spaces split into empty entries.
                    RobotScriptParamsResultJson = string.Join(" ", tokens.Skip(1));
                }
                else
                {
                    // Lines that do not start with a date, such as stack traces, go to the local
                    // log as warnings.
                    if (DateTime.TryParse(tokens.ElementAt(0), out var _))
                    {
                        // A dated line with fewer than three tokens throws here and is reported by
                        // the catch as a parsing error.
                        var dateTime = DateTime.Parse($"{tokens.ElementAt(0)} {tokens.ElementAt(1)}");
                        var level    = tokens.ElementAt(2);
                        var mess     = string.Join(" ", tokens.Skip(3));

                        OnConnectionLogEvent(new LogRobotEventArgs(dateTime, level, mess));
                    }
                    else
                    {
                        OnLocalLogEvent(new LogRobotEventArgs(DateTime.Now, "Warning", data));
                    }
                }
            }
            catch (Exception e)
            {
                OnLocalLogEvent(new LogRobotEventArgs(DateTime.Now, "Error", string.Format(Resources.RobotBase_LogParsingError_Data, data)));
                OnLocalLogEvent(new LogRobotEventArgs(DateTime.Now, "Warning", string.Format(Resources.RobotBase_LogParsingError_Data, e)));
            }
        }

        private protected void LogErrorData(string data)
        {
            if (data == null)
            {
                return;
            }
            RobotLogger.Debug(string.Format(Resources.RobotBase_LogErrorData_Message, data));
            // Errors accumulate one per line, with no leading newline before the first.
            ErrorMessage = ErrorMessage + (string.IsNullOrWhiteSpace(ErrorMessage) ? string.Empty : Environment.NewLine) + data;
            OnRobotExceptionEvent();
        }
    }
}
