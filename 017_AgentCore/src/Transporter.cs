/*
 * Links the agent's hub connection to the master with one robot executor at a time.
 * ConnectMasterAsync builds the connection, wires its status, start, stop and disconnect events,
 * and publishes it globally. A start request claims the shared robot slot under a lock, optionally
 * opens an RDP session, obtains a license if needed, subscribes to the robot's events and runs the
 * script. The robot's finish, stop and exception events close the RDP session and report back to
 * the master. The slot is cleared again by stop requests, disconnects, robot exceptions and the
 * start handler's own cleanup.
 */
using Agent.Core.EventArgs;
using Agent.Core.RDP;
using Agent.Core.Robot;
using Agent.Logging;
using Agent.Rdp;
using VALVINOR.Master;
using VALVINOR.Plugin.TestRunner;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;


namespace Agent.Core
{
    public class Transporter : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so TryMakeRobot calls on every Transporter instance are serialized, although
        /// each instance keeps its own robot slot.
        /// </summary>
        private static readonly object _locker = new object();
        private AgentConnection _connection;
        /// <summary>
        /// The single robot slot: non-null means a robot is claimed. TryMakeRobot fills it; stop,
        /// disconnect, exception and start-cleanup paths empty it.
        /// </summary>
        private IRobot _robot;
        private readonly RDPSession _rdpSession;
        private readonly IRdpClientFactory _rdpClientFactory;
        private readonly IConnectionSettings _connectionSettings;

        /// <summary>
        /// Set on each connect; when true, a failed RDP open stops the robot and ends the start
        /// request.
        /// </summary>
        private  bool _stopRobotOnRDPException;

        /// <summary>
        /// Both events start with an empty delegate, so raising them cannot hit a null handler
        /// list.
        /// </summary>
        public event EventHandler Disconnected = delegate { };
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        private HubConnectionState _connectionStatus;
        public HubConnectionState ConnectionStatus
        {
            get => _connectionStatus;
            // Raises PropertyChanged on every assignment, even when the status does not change.
            set
            {
                _connectionStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionStatus)));
            }
        }

        public Transporter(IRdpClientFactory rdpClientFactory, IConnectionSettings connectionSettings)
        {
            _rdpClientFactory = rdpClientFactory ?? throw new ArgumentNullException(nameof(rdpClientFactory));
            _connectionSettings = connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings));

            _rdpSession = new RDPSession(rdpClientFactory);
        }

        /// <summary>
        /// Subscribes the handlers and publishes the connection globally before connecting, so
        /// status events raised during ConnectAsync are already handled. On failure the connection
        /// is torn down, the status is forced to Disconnected and the original exception is
        /// rethrown.
        /// </summary>
        public async Task ConnectMasterAsync(string connectionUrl, string agentUid, bool stopRobotOnRDPException, CancellationToken cancellationToken = default)
        {
            _stopRobotOnRDPException = stopRobotOnRDPException;

            _connection = new AgentConnection(connectionUrl, agentUid);
            _connection.OnStatusChanged += Connection_OnStatusChanged;
            _connection.OnStartRobotRequest += Connection_OnStartRobotRequest;
            _connection.OnStopRobotRequest += Connection_OnStopRobotRequest;
            _connection.OnDisconnectRequest += Connection_OnDisconnectRequest;
            MasterConnection.GlobalConnection = _connection;
            try
            {
                await _connection.ConnectAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                AgentLogger.Error("Connection Fail");
                AgentLogger.Error(ex);
                try
                {
                    // Errors from this cleanup are swallowed so that the rethrow below carries the
                    // connect failure, not a teardown failure.
                    await _connection.DisconnectAsync(false);
                }
                catch
                {
                }
                if (ConnectionStatus != HubConnectionState.Disconnected)
                {
                    ConnectionStatus = HubConnectionState.Disconnected;
                }

                throw;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and its exceptions are not returned to them.
        /// Handlers are removed only after DisconnectAsync completes, so a Disconnected status
        /// raised during it still reaches Connection_OnStatusChanged.
        /// </summary>
        public async void DisconnectMasterAsync()
        {
            if (_connection == null)
            {
                return;
            }

            await _connection.DisconnectAsync(true);
            _connection.OnStatusChanged -= Connection_OnStatusChanged;
            _connection.OnStartRobotRequest -= Connection_OnStartRobotRequest;
            _connection.OnStopRobotRequest -= Connection_OnStopRobotRequest;
            _connection.OnDisconnectRequest -= Connection_OnDisconnectRequest;

            if (_robot != null)
            {
                try
                {
                    await _robot.StopAsync(false);
                }
                catch (Exception ex)
                {
                    AgentLogger.Error(ex);
                }
                finally
                {
                    _robot = null;
                }
            }
        }

        /// <summary>
        /// On Disconnected, clears the global connection, starts a stop of the current robot
        /// without awaiting it, empties the slot and raises Disconnected.
        /// </summary>
        private void Connection_OnStatusChanged(object sender, ConnectionStatusEventArgs e)
        {
            ConnectionStatus = e.Status;

            if (e.Status == HubConnectionState.Disconnected)
            {
                MasterConnection.GlobalConnection = null;

                _robot?.StopAsync(false);
                _robot = null;
                Disconnected?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private async void Connection_OnStartRobotRequest(object sender, StartRobotEventArgs e)
        {
            // Remembers the robot this request claimed, so cleanup touches only that instance even
            // if _robot is later replaced or cleared.
            IRobot robot = null;
            try
            {
                // Another robot holds the slot: robot stays null, so the finally blocks change
                // nothing.
                if (!TryMakeRobot())
                    return;
                robot = _robot;

                if (e.InputParams != null)
                {
                    if (!String.IsNullOrWhiteSpace(e.InputParams.AgentLogin))
                    {
                        // Closes any previous session first; note that height is passed before
                        // width to Open.
                        await _rdpSession.Close();

                        CheckRdpFactorySettings();
                        var rdpStatus = await _rdpSession.Open(e.InputParams.AgentLogin, e.InputParams.AgentPassword, e.InputParams.ScreenHeight, e.InputParams.ScreenWidth);
                        _connection.SendLog(DateTime.Now, rdpStatus.Started ? nameof(NLog.LogLevel.Info) : nameof(NLog.LogLevel.Warn), rdpStatus.Message);
                        // A failed RDP open aborts the start only when the flag is set; otherwise
                        // the robot runs anyway and the master only receives a Warn log.
                        if (!rdpStatus.Started && _stopRobotOnRDPException)
                        {
                            await _robot.StopAsync(false);
                            return;
                        }
                    }
                }

                _robot.SetMasterVersion(_connection.MasterVersion);

                // Without a local license the robot needs one from the master. A null or
                // whitespace answer empties the slot, reports that no license is vacant and
                // returns; the outer finally still disposes the claimed robot.
                if (!_robot.HaveLocalLicense)
                {
                    AgentLogger.Info("Competitive license requesting.");

                    var competitiveLicense = await _connection.RequestLicense();
                    if (String.IsNullOrWhiteSpace(competitiveLicense))
                    {
                        AgentLogger.Warning("No competitive license.");

                        _robot = null;

                        _connection.SendLog(DateTime.Now, nameof(NLog.LogLevel.Error), "No competitive license.");
                        _connection.SendOnNoVacantLicense();

                        return;
                    }
                    else
                    {
                        AgentLogger.Info("Competitive license received.");
                        _robot.SetCompetitiveLicense(competitiveLicense);
                    }
                }

                // Subscribing only after license checks means events raised during StartAsync
                // reach this handler and the master.
                SubscribeToRobot();

                _connection.SendLog(DateTime.Now, NLog.LogLevel.Info.ToString(), "Robot started at agent process");

                try
                {
                    // A script path, when present, takes precedence over the in-memory archive
                    // bytes.
                    if (string.IsNullOrEmpty(e.PathScriptFile))
                        await _robot.StartAsync(e.FileBytes, e.EntryPoint, e.Parameters, e.InputParams?.IsDetailedLog ?? false).ConfigureAwait(false);
                    else
                        await _robot.StartAsync(e.PathScriptFile, e.EntryPoint, e.Parameters, e.InputParams?.IsDetailedLog ?? false).ConfigureAwait(false);
                }

                catch (Exception ex)
                {
                    _connection.SendLog(DateTime.Now, nameof(NLog.LogLevel.Error), ex.Message);
                    _connection.SendOnRobotException();
                }
                finally
                {
                    // Uses the local robot, not _robot, which may already be null or hold another
                    // request's robot.
                    UnsubscribeFromRobot(robot);

                    // Frees the slot only if it still holds this handler's robot; the outer
                    // finally disposes it.
                    Interlocked.CompareExchange(ref _robot, null, robot);
                }
                
            }
            catch (Exception ex)
            {
                // Failures from the setup steps are reported here.
                _connection.SendLog(DateTime.Now, NLog.LogLevel.Error.ToString(), ex.ToString());
                AgentLogger.Error(ex);
                _connection.SendOnRobotException();
            }
            finally
            {
                // Atomically frees the slot if it still holds this handler's robot, then disposes
                // that robot, so a robot claimed by a later request is left alone.
                Interlocked.CompareExchange(ref _robot, null, robot);
                robot?.Dispose();
            }
        }


        /// <summary>
        /// Claims the slot by creating a new RobotCoreExecutor under the lock; returns false
        /// without changes when a robot is already claimed.
        /// </summary>
        internal bool TryMakeRobot()
        {
            lock (_locker)
            {
                if (_robot != null)
                {
                    AgentLogger.Info("Robot is already busy.");
                    return false;
                }

                UnsubscribeFromRobot(_robot);

                _robot = new RobotCoreExecutor();

                return true;
            }
        }

        /// <summary>
        /// Starts a stop without awaiting it, only if the robot reports busy, and empties the slot
        /// in either case; the start handler still disposes its own robot when its run returns.
        /// </summary>
        private void Connection_OnStopRobotRequest(object sender, System.EventArgs e)
        {
            if (_robot == null)
            {
                AgentLogger.Error("Robot is not working.");
                return;
            }

            if (_robot.IsBusy)
            {
                _robot.StopAsync(true);
            }
            _robot = null;
        }

        /// <summary>
        /// Disconnects only from the Connected state; requests in other states are ignored.
        /// </summary>
        private void Connection_OnDisconnectRequest(object sender, System.EventArgs e)
        {
            if (ConnectionStatus == HubConnectionState.Connected)
            {
                DisconnectMasterAsync();
            }
        }

        private void Robot_OnStart(object sender, DataReceivedEventArgs e)
        {
            AgentLogger.Info(Properties.Resources.Transporter_RobotOnStart_Message);
        }

        /// <summary>
        /// Closes the RDP session before telling the master the robot stopped.
        /// </summary>
        private async void Robot_OnStop(object sender, DataReceivedEventArgs e)
        {
            AgentLogger.Info(Properties.Resources.Transporter_RobotOnStop_Message);
            await _rdpSession.Close();
            _connection.SendOnRobotStoped();
        }

        private void Robot_OnConnectionLog(object sender, LogRobotEventArgs e)
        {
            _connection.SendLog(e.DateTime, e.Level, e.Message);
        }

        /// <summary>
        /// KillRobot reports and disposes whatever robot is currently in the slot, then the RDP
        /// session is closed and the exception is reported.
        /// </summary>
        private async void Robot_OnRobotException(object sender, DataReceivedEventArgs e)
        {
            if (_robot != null)
            {
                KillRobot("Error: robot exception");
            }
            AgentLogger.Error(Properties.Resources.Transporter_RobotException_Message);
            await _rdpSession.Close();
            _connection.SendOnRobotException();
        }

        /// <summary>
        /// Sends the result JSON of the robot that raised the event, read from sender rather than
        /// _robot.
        /// </summary>
        private async void Robot_OnFinish(object sender, DataReceivedEventArgs e)
        {
            AgentLogger.Info(Properties.Resources.Transporter_RobotOnFinish_Message);
            await _rdpSession.Close();
            _connection.SendOnRobotFinished(((IRobot)sender).RobotScriptParamsResultJson);
        }

        /// <summary>
        /// Matches the exact level strings only; any other value, such as "Warn", is dropped
        /// without logging.
        /// </summary>
        private void Robot_OnLocalLog(object sender, LogRobotEventArgs e)
        {
            switch (e.Level)
            {
                case "Fatal":
                    Robot.Logging.RobotLogger.Fatal(e.Message);
                    break;
                case "Error":
                    Robot.Logging.RobotLogger.Error(e.Message);
                    break;
                case "Warning":
                    Robot.Logging.RobotLogger.Warning(e.Message);
                    break;
                case "Info":
                    Robot.Logging.RobotLogger.Info(e.Message);
                    break;
                case "Debug":
                    Robot.Logging.RobotLogger.Debug(e.Message);
                    break;
                case "Trace":
                    Robot.Logging.RobotLogger.Trace(e.Message);
                    break;
            }
        }

        /// <summary>
        /// Attaches to whichever robot is in the slot; UnsubscribeFromRobot detaches the same six
        /// handlers.
        /// </summary>
        private void SubscribeToRobot()
        {
            if (_robot != null)
            {
                _robot.OnFinish += Robot_OnFinish;
                _robot.OnConnectionLog += Robot_OnConnectionLog;
                _robot.OnRobotException += Robot_OnRobotException;
                _robot.OnStart += Robot_OnStart;
                _robot.OnStop += Robot_OnStop;
                _robot.OnLocalLog += Robot_OnLocalLog;
            }
        }

        private void UnsubscribeFromRobot(IRobot robot)
        {
            if (robot != null)
            {
                robot.OnFinish -= Robot_OnFinish;
                robot.OnConnectionLog -= Robot_OnConnectionLog;
                robot.OnStart -= Robot_OnStart;
                robot.OnStop -= Robot_OnStop;
                robot.OnRobotException -= Robot_OnRobotException;
                robot.OnLocalLog -= Robot_OnLocalLog;
            }
        }

        /// <summary>
        /// Reports the error only when a connection exists, then disposes the robot in the slot and
        /// empties the slot.
        /// </summary>
        private void KillRobot(string exceptionMessage)
        {
            if (_connection != null)
            {
                _connection.SendLog(DateTime.Now, NLog.LogLevel.Error.ToString(), exceptionMessage);
                _connection.SendOnRobotException();
            }

            if (_robot != null)
            {
                _robot.Dispose();
                _robot = null;
            }
        }

        /// <summary>
        /// Chooses the RDP client kind from the LegacySessionAuth setting; it is called just before
        /// each session open so the current setting applies.
        /// </summary>
        private void CheckRdpFactorySettings()
        {
            _rdpClientFactory.SetRdpClientKind(_connectionSettings.LegacySessionAuth ? RdpClientKind.WithSetWorkArea : RdpClientKind.WithoutSetWorkArea);
        }
    }
}
