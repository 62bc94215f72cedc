using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agent.Core;
using Agent.Interactions;
using Agent.Logging;
using Agent.Properties;
using Microsoft.AspNetCore.SignalR.Client;
using ReactiveUI;
using VALVINOR.Diagnostic;

namespace Agent.ViewModels
{
    /// <summary>
    /// The settings window: the Master's address, the Agent's UID and auto-connect (saved on each
    /// change), the connection status, connect, cancel and disconnect, and the log export.
    /// </summary>
    public class SettingsViewModel : ReactiveObject
    {
        private readonly Transporter _transporter;
        private readonly IConnectionSettings _connectionSettings;
        private readonly ObservableAsPropertyHelper<HubConnectionState> _connectionStatus;
        private CancellationTokenSource _connectCancellation;

        private string _connectionUrl;
        private string _agentUid;
        private bool? _autoConnectOnStartup;

        public SettingsViewModel(Transporter transporter, IConnectionSettings connectionSettings)
        {
            _transporter = transporter;
            _connectionSettings = connectionSettings;
            _connectionUrl = connectionSettings.ConnectionUrl;
            _agentUid = connectionSettings.AgentUid;
            _autoConnectOnStartup = connectionSettings.AutoConnectOnStartup;

            // The transporter reports from the connection's threads.
            _connectionStatus = transporter.WhenAnyValue(t => t.ConnectionStatus)
                .ToProperty(this, vm => vm.ConnectionStatus, transporter.ConnectionStatus, scheduler: RxApp.MainThreadScheduler);

            var status = this.WhenAnyValue(vm => vm.ConnectionStatus);
            Connect = ReactiveCommand.CreateFromTask(ConnectAsync, status.Select(s => s == HubConnectionState.Disconnected));
            CancelConnect = ReactiveCommand.Create(() => _connectCancellation?.Cancel(), status.Select(s => s == HubConnectionState.Connecting));
            Disconnect = ReactiveCommand.Create(() => _transporter.DisconnectMasterAsync(),
                status.Select(s => s is HubConnectionState.Connected or HubConnectionState.Reconnecting));
            UnloadLogsCommand = ReactiveCommand.CreateFromTask(UnloadLogsAsync);
            UnloadLogsCommand.ThrownExceptions.Subscribe(ex => AgentLogger.Error(ex));

            this.WhenAnyValue(vm => vm.ConnectionUrl, vm => vm.AgentUid, vm => vm.AutoConnectOnStartup)
                .Skip(1)
                .Subscribe(_ => SaveSettings());

            if (connectionSettings.AutoConnectOnStartup)
            {
                Connect.Execute().Subscribe();
            }
        }

        public string ConnectionUrl
        {
            get => _connectionUrl;
            set => this.RaiseAndSetIfChanged(ref _connectionUrl, value);
        }

        public string AgentUid
        {
            get => _agentUid;
            set => this.RaiseAndSetIfChanged(ref _agentUid, value);
        }

        public bool? AutoConnectOnStartup
        {
            get => _autoConnectOnStartup;
            set => this.RaiseAndSetIfChanged(ref _autoConnectOnStartup, value);
        }

        public HubConnectionState ConnectionStatus => _connectionStatus.Value;

        public ReactiveCommand<Unit, Unit> Connect { get; }

        public ReactiveCommand<Unit, Unit> CancelConnect { get; }

        public ReactiveCommand<Unit, Unit> Disconnect { get; }

        public ReactiveCommand<Unit, Unit> UnloadLogsCommand { get; }

        /// <summary>
        /// Asks for a file to save to, from a suggested path; "" when none is chosen.
        /// </summary>
        public Interaction<string, string> ShowSaveFileDialogInteraction { get; } = new();

        /// <summary>
        /// A cancelled connect ends quietly; any other failure is shown through ConnectionError.
        /// </summary>
        private async Task ConnectAsync()
        {
            _connectCancellation = new CancellationTokenSource();
            try
            {
                await _transporter.ConnectMasterAsync(ConnectionUrl, AgentUid, _connectionSettings.StopRobotOnRDPException, _connectCancellation.Token);
            }
            catch (OperationCanceledException)
            {
                AgentLogger.Info("Connection cancelled");
            }
            catch (Exception ex)
            {
                await MessageInteractions.ConnectionError.Handle(ex.Message);
            }
        }

        /// <summary>
        /// Zips the Agent's recent log files and the system facts into the chosen file.
        /// </summary>
        private async Task UnloadLogsAsync()
        {
            var path = await ShowSaveFileDialogInteraction.Handle(DiagnosticsCollectionManager.GetUniqueName("Agent"));
            if (!string.IsNullOrEmpty(path))
            {
                await Task.Run(() => DiagnosticsCollectionManager.CollectDiagnostics(path));
                AgentLogger.Info("Logs saved to " + path);
            }
        }

        private void SaveSettings()
        {
            _connectionSettings.ConnectionUrl = ClientSettings.Default.ConnectionUrl = ConnectionUrl;
            _connectionSettings.AgentUid = ClientSettings.Default.AgentUid = AgentUid;
            _connectionSettings.AutoConnectOnStartup = ClientSettings.Default.AutoConnectOnStartup = AutoConnectOnStartup == true;
            ClientSettings.Default.Save();
        }
    }
}
