using System.Reactive;
using System.Reactive.Linq;
using BR.Master.Enum;
using ObsaNex.MasterConnection.MasterConnectors;
using ReactiveUI;
using Studio.Interactions;
using Studio.MasterServer;
using Studio.Settings;

namespace Studio.ViewModels.Master;

/// <summary>
/// The Master connection dialog; its router shows the connect panel.
/// </summary>
public class MasterConnectionHostViewModel : ReactiveObject, IScreen
{
    public RoutingState Router { get; } = new();
}

/// <summary>
/// Address, credentials and the connect and disconnect commands; the values are kept in the settings.
/// </summary>
public class MasterConnectPanelViewModel : ReactiveObject, IRoutableViewModel
{
    private readonly UserConnection _connection;
    private readonly ApplicationSettings _settings = ApplicationSettings.Default;
    private string _serverAddress;
    private string _userName;
    private string _password;
    private bool _autoConnectToMaster;

    public MasterConnectPanelViewModel(MasterConnectionHostViewModel host, UserConnection connection)
    {
        HostScreen = host;
        _connection = connection;
        _serverAddress = _settings.MasterServerAddress;
        _userName = _settings.MasterUserName;
        _password = _settings.MasterPassword is { } encrypted ? MasterPasswordEncryption.DecryptPassword(encrypted) : null;
        _autoConnectToMaster = _settings.AutoConnectToMaster;

        connection.WhenAnyValue(x => x.Status).Subscribe(_ => this.RaisePropertyChanged(nameof(Status)));
        var disconnected = connection.WhenAnyValue(x => x.Status, s => s is ConnectionStatus.Disconnected or ConnectionStatus.Fail);
        var canConnect = this.WhenAnyValue(x => x.ServerAddress, x => x.UserName,
                (address, user) => Uri.TryCreate(address, UriKind.Absolute, out _) && !string.IsNullOrEmpty(user))
            .CombineLatest(disconnected, (valid, free) => valid && free);
        Connect = ReactiveCommand.CreateFromTask(async () =>
        {
            _settings.MasterServerAddress = ServerAddress;
            _settings.MasterUserName = UserName;
            _settings.MasterPassword = MasterPasswordEncryption.EncryptPassword(Password ?? string.Empty);
            await _connection.ConnectAsync(new Uri(ServerAddress), UserName, Password ?? string.Empty);
        }, canConnect);
        Connect.ThrownExceptions.SelectMany(e => MessageInteractions.MasterBackgroundConnectionError.Handle(e)).Subscribe();
        Disconnect = ReactiveCommand.CreateFromTask(_connection.DisconnectAsync,
            connection.WhenAnyValue(x => x.Status, s => s is ConnectionStatus.Connected));
        RemoveCredentials = ReactiveCommand.Create(() =>
        {
            UserName = Password = _settings.MasterUserName = null;
            _settings.MasterPassword = null;
        });
    }

    public string UrlPathSegment => "master-connect";

    public IScreen HostScreen { get; }

    public ConnectionStatus Status => _connection.Status;

    public string ServerAddress { get => _serverAddress; set => this.RaiseAndSetIfChanged(ref _serverAddress, value); }
    public string UserName { get => _userName; set => this.RaiseAndSetIfChanged(ref _userName, value); }
    public string Password { get => _password; set => this.RaiseAndSetIfChanged(ref _password, value); }
    /// <summary>Goes to the settings as it is ticked, connected or not (the address and credentials on Connect).</summary>
    public bool AutoConnectToMaster { get => _autoConnectToMaster; set => _settings.AutoConnectToMaster = this.RaiseAndSetIfChanged(ref _autoConnectToMaster, value); }

    public ReactiveCommand<Unit, Unit> Connect { get; }
    public ReactiveCommand<Unit, Unit> Disconnect { get; }
    public ReactiveCommand<Unit, Unit> RemoveCredentials { get; }
}
