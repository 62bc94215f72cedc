namespace ObsaNex.MasterConnection;

/// <summary>
/// Creates an unstarted hub connection from the options.
/// </summary>
public interface IHubConnectionFactory
{
    IHubConnection CreateConnection(HubConnectionFactoryOptions factoryOptions);
}
