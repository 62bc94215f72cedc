using System;
using System.Threading;
using System.Threading.Tasks;
using Agent.Logging;
using Agent.Rdp;
using ObsaNex.Helpers;

namespace Agent.Core.RDP
{
    /// <summary>
    /// Holds at most one local RDP client. Replacing or clearing it disposes the previous client.
    /// </summary>
    class RDPSession
    {
        /// <summary>
        /// Connects to this machine's own RDP listener on the standard RDP port.
        /// </summary>
        private const string LOCAL_IP = "127.0.0.1";
        private const string DOMAIN = "";
        private const int    PORT   = 3389;

        private const string LOG_SUCCESS_CREATE_RDP_SESSION = "Successfully created the RDP session.";
        private const string LOG_FAILED_CREATE_RDP_SESSION  = "Failed to create an RDP session!";
        private const string LOG_FAILED_CREATE_RDP_SESSION_UNMANAGED  = "[Unmanaged exception. See Windows Event Logs for details.]";
        private const string LOG_FAILED_CLOSE_RDP_SESSION  = "Failed to close an RDP session!";

        private readonly IRdpClientFactory    _rdpClientFactory;
        private          IRdpClient           _rdpClient;

        public RDPSession(IRdpClientFactory rdpClientFactory)
        {
            _rdpClientFactory = rdpClientFactory;
        }
        
        private IRdpClient RdpClient
        {
            get => _rdpClient;
            // Exchange returns the old client, whose disposal is started but not awaited.
            // Assigning null disposes the current client.
            set => Interlocked.Exchange(ref _rdpClient, value)?.DisposeAsync();
        }
        
        internal async Task<RDPStatus> Open(string username,
                                            string password,
                                            int    desktopHeight = 1080,
                                            int    desktopWidth  = 1920)
        {
            string message = string.Empty;

            try
            {
                var options = new RdpConnectionOptions
                              {
                                  Host          = LOCAL_IP,
                                  Port          = PORT,
                                  UserName      = UserName.Parse(username),
                                  Password      = password,
                                  DesktopWidth  = Math.Max(800, desktopWidth), 
                                  DesktopHeight = Math.Max(600, desktopHeight)
                              };

                // Calling Open again replaces and disposes any existing client.
                RdpClient = _rdpClientFactory.CreateClient();
                await RdpClient.ConnectAsync(options);

                message = LOG_SUCCESS_CREATE_RDP_SESSION;
                AgentLogger.Info(message);

                // Attached only after a successful connect. If ConnectAsync throws, no handler is
                // attached.
                SubscribeToRdpProcessEvents(subscribe: true);

                // Reports the client's own connection state. The null check covers a connection
                // lost before this line.
                return new RDPStatus(RdpClient?.IsConnected == true, message);
            }
            catch (Exception ex)
            {
                // Failures come back as a status with the full exception text instead of being
                // thrown.
                message = LOG_FAILED_CREATE_RDP_SESSION + " " + ex;
                AgentLogger.Warning(message);

                return new RDPStatus(false, message);
            }
        }

        internal async Task Close()
        {
            // Does nothing when no session is open or it was already lost.
            if (RdpClient is null)
                return;

            // Detached first so a deliberate disconnect is not logged as a lost process.
            SubscribeToRdpProcessEvents(subscribe: false);

            try
            {
                await RdpClient.DisconnectAsync();
                AgentLogger.Info("RDP disconnected manually.");
            }
            catch (Exception ex)
            {
                AgentLogger.Warning(LOG_FAILED_CLOSE_RDP_SESSION + " " + ex);
            }

            // Cleared even when the disconnect fails, which disposes the client.
            RdpClient = null;
        }

        private void SubscribeToRdpProcessEvents(bool subscribe)
        {
            if (subscribe)
                RdpClient.ConnectionLost += OnRdpClientLost;
            else
                RdpClient.ConnectionLost -= OnRdpClientLost;
        }

        /// <summary>
        /// Drops the client so a later Open or Close starts from no session.
        /// </summary>
        private void OnRdpClientLost(object s, System.EventArgs e)
        {
            AgentLogger.Warning("FreeRDP process exited.");
            SubscribeToRdpProcessEvents(subscribe: false);

            RdpClient = null;
        }
    }
}
