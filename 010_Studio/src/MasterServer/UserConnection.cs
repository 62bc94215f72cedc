using BR.Master.Enum;
using ObsaNex.MasterConnection.MasterConnectors;
using System.Reactive.Linq;
using ReactiveUI;
using Refit;
using Studio.Interactions;
using Studio.Localization;

namespace Studio.MasterServer;

/// <summary>
/// The Studio user's one connection to the Master server, over <see cref="MasterConnector"/>.
/// </summary>
public sealed class UserConnection : ReactiveObject
{
    private ConnectionStatus _status = ConnectionStatus.Disconnected;

    /// <summary>The connector while connected, else null.</summary>
    private MasterConnector _connector;
    private MasterProjectApi _projects;

    public static UserConnection Instance { get; } = new();

    private UserConnection()
    {
    }

    /// <summary>The Master's project routes while connected, else null.</summary>
    public MasterProjectApi Projects
    {
        get => _projects;
        private set => this.RaiseAndSetIfChanged(ref _projects, value);
    }

    public ConnectionStatus Status
    {
        get => _status;
        private set => this.RaiseAndSetIfChanged(ref _status, value);
    }


    /// <summary>
    /// Connects with the given address and credentials; a failed attempt goes back to
    /// <see cref="ConnectionStatus.Disconnected"/> (the address and login can be edited again) and throws; refused
    /// credentials throw with the Master's message. A Master that gives no competitive licence is told through
    /// <see cref="MessageInteractions.CompetitiveLicenseError"/>; the connection stays.
    /// </summary>
    public async Task ConnectAsync(Uri address, string login, string password)
    {
        Status = ConnectionStatus.Connecting;
        try
        {
            var connector = new MasterConnector(address, login, password);
            await connector.RequestTokenAsync();
            await connector.ConnectAsync();
            _connector = connector;
            Projects = new MasterProjectApi(address, connector.AccessToken);
            Status = ConnectionStatus.Connected;
        }
        catch (ApiException ex) when (!string.IsNullOrEmpty(ex.Content))
        {
            Status = ConnectionStatus.Disconnected;
            throw new InvalidOperationException(ex.Content, ex);
        }
        catch
        {
            Status = ConnectionStatus.Disconnected;
            throw;
        }

        if (await _connector.LockLicenseAsync() is null)
            await MessageInteractions.CompetitiveLicenseError.Handle(new InvalidOperationException(Messages.MessageBox_NoCompetitiveLicense_Message));
    }

    public async Task DisconnectAsync()
    {
        if (_connector is { } connector)
        {
            _connector = null;
            Projects = null;
            await connector.DisconnectAsync();
        }

        Status = ConnectionStatus.Disconnected;
    }
}
