using BR.Master.Enum;
using ObsaNex.MasterConnection.MasterConnectors;
using ReactiveUI;

namespace Studio.MasterServer;

/// <summary>
/// The Studio user's one connection to the Master server, over <see cref="MasterConnector"/>.
/// </summary>
public sealed class UserConnection : ReactiveObject
{
    private ConnectionStatus _status = ConnectionStatus.Disconnected;

    /// <summary>The connector while connected, else null.</summary>
    private MasterConnector _connector;

    public static UserConnection Instance { get; } = new();

    private UserConnection()
    {
    }

    public ConnectionStatus Status
    {
        get => _status;
        private set => this.RaiseAndSetIfChanged(ref _status, value);
    }


    /// <summary>
    /// Connects with the given address and credentials; a failed attempt goes back to
    /// <see cref="ConnectionStatus.Disconnected"/> (the address and login can be edited again) and throws.
    /// </summary>
    public async Task ConnectAsync(Uri address, string login, string password)
    {
        Status = ConnectionStatus.Connecting;
        try
        {
            var connector = new MasterConnector(address, login, password);
            await connector.ConnectAsync();
            _connector = connector;
            Status = ConnectionStatus.Connected;
        }
        catch
        {
            Status = ConnectionStatus.Disconnected;
            throw;
        }
    }

    public async Task DisconnectAsync()
    {
        if (_connector is { } connector)
        {
            _connector = null;
            await connector.DisconnectAsync();
        }

        Status = ConnectionStatus.Disconnected;
    }
}
