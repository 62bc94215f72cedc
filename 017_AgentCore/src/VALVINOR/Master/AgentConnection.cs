using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Agent.Core.EventArgs;
using Microsoft.AspNetCore.SignalR.Client;
using ObsaNex.MasterConnection;
using ObsaNex.MasterConnection.Helpers;
using ObsaNex.MasterConnection.MasterConnectors;
using Refit;

namespace VALVINOR.Master
{
    /// <summary>
    /// The Agent's link to the Master server: the hub {base}agentHub, reached with a machine-key
    /// token whose key is the Agent's UID.
    /// Server to Agent: StartRobot(StartRobotEventArgs), StopRobot(), Disconnect().
    /// Agent to server: SendLog(DateTime, level, message), GetLicense() (a competitive licence, or
    /// an empty string when none is vacant), NoVacantLicense(), RobotException(), RobotStopped(),
    /// RobotFinished(resultJson). Calls made while the link is down are sent once it is back.
    /// </summary>
    public class AgentConnection
    {
        private readonly string _url;
        private readonly string _uid;
        private readonly CancellationTokenSource _cancellation = new();
        private HubConnection _hubConnection;
        private PersistentInvoker _invoker;

        public AgentConnection(string url, string uid)
        {
            _url = url;
            _uid = uid;
        }

        internal event EventHandler<ConnectionStatusEventArgs> OnStatusChanged;
        public event EventHandler<StartRobotEventArgs> OnStartRobotRequest;
        public event EventHandler OnStopRobotRequest;
        public event EventHandler OnDisconnectRequest;

        public Version MasterVersion { get; private set; }

        /// <summary>
        /// Reports Connecting, then Connected once the hub is joined and the Master's version read.
        /// Throws on a bad address, a refused token or an unreachable server.
        /// </summary>
        public async Task ConnectAsync(CancellationToken cancellationToken = default)
        {
            RaiseStatus(HubConnectionState.Connecting);

            var baseUri = new Uri(_url.EndsWith('/') ? _url : _url + "/");
            var (connection, accessToken) = new AgentHubConnectionFactory(baseUri, _uid).Create();
            _hubConnection = connection;
            _hubConnection.On<StartRobotEventArgs>("StartRobot", e => OnStartRobotRequest?.Invoke(this, e));
            _hubConnection.On("StopRobot", () => OnStopRobotRequest?.Invoke(this, EventArgs.Empty));
            _hubConnection.On("Disconnect", () => OnDisconnectRequest?.Invoke(this, EventArgs.Empty));
            _hubConnection.Reconnecting += OnReconnecting;
            _hubConnection.Reconnected += OnReconnected;
            _hubConnection.Closed += OnClosed;
            _invoker = new PersistentInvoker(_hubConnection);

            await _hubConnection.StartAsync(cancellationToken);

            using var httpClient = new HttpClient { BaseAddress = baseUri };
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.Value);
            MasterVersion = new Version(await RestService.For<IMasterApi>(httpClient).GetMasterVersionAsync());

            RaiseStatus(HubConnectionState.Connected);
        }

        /// <summary>
        /// Leaves the hub; with <paramref name="raiseStatusChanged"/> the Disconnected status is
        /// reported.
        /// </summary>
        public async Task DisconnectAsync(bool raiseStatusChanged)
        {
            _cancellation.Cancel();
            if (_hubConnection != null)
            {
                _hubConnection.Reconnecting -= OnReconnecting;
                _hubConnection.Reconnected -= OnReconnected;
                _hubConnection.Closed -= OnClosed;
                await _hubConnection.DisposeAsync();
            }

            if (raiseStatusChanged)
            {
                RaiseStatus(HubConnectionState.Disconnected);
            }
        }

        public void SendLog(DateTime dateTime, string level, string message) => _invoker?.InvokeAndForget("SendLog", dateTime, level, message);

        /// <summary>
        /// Asks the Master for a competitive licence; an empty string means none is vacant.
        /// </summary>
        public Task<string> RequestLicense() => _invoker.PersistInvokeAsync<string>("GetLicense", _cancellation.Token);

        public void SendOnNoVacantLicense() => _invoker?.InvokeAndForget("NoVacantLicense");

        public void SendOnRobotException() => _invoker?.InvokeAndForget("RobotException");

        public void SendOnRobotStoped() => _invoker?.InvokeAndForget("RobotStopped");

        public void SendOnRobotFinished(string resultJson) => _invoker?.InvokeAndForget("RobotFinished", resultJson);

        private void RaiseStatus(HubConnectionState status) => OnStatusChanged?.Invoke(this, new ConnectionStatusEventArgs { Status = status });

        private Task OnReconnecting(Exception exception)
        {
            RaiseStatus(HubConnectionState.Reconnecting);
            return Task.CompletedTask;
        }

        private async Task OnReconnected(string connectionId)
        {
            RaiseStatus(HubConnectionState.Connected);
            await _invoker.InvokeAllNotInvokedMethods();
        }

        private Task OnClosed(Exception exception)
        {
            RaiseStatus(HubConnectionState.Disconnected);
            return Task.CompletedTask;
        }

        private sealed class AgentHubConnectionFactory(Uri instanceUri, string agentUid) : HubConnectionFactory(new HttpClient(), instanceUri, agentUid)
        {
            protected override Uri GetHubUri() => new(InstanceUri, "agentHub");

            protected override Uri GetAccessTokenUri() => new(InstanceUri, "api/Token/Machine");

            public (HubConnection Connection, IAccessToken AccessToken) Create() => GetHubConnection(null);
        }
    }
}
