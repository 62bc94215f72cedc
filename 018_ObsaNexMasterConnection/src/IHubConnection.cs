using Microsoft.AspNetCore.SignalR.Client;

namespace ObsaNex.MasterConnection;

/// <summary>
/// A SignalR hub connection to the Master server, as <see cref="HubConnectionWrapper"/> passes it on.
/// </summary>
public interface IHubConnection
{
    Uri ServerUri { get; }
    HubConnectionState State { get; }

    event Func<Exception?, Task> Closed;
    event Func<string?, Task> Reconnected;
    event Func<Exception?, Task> Reconnecting;

    Task StartAsync(CancellationToken cancellationToken = default);
    Task StopAsync(CancellationToken cancellationToken = default);
    Task<object?> InvokeCoreAsync(string methodName, Type returnType, object?[] args, CancellationToken cancellationToken = default);
    Task SendCoreAsync(string methodName, object?[] args, CancellationToken cancellationToken = default);
    IDisposable On(string methodName, Type[] parameterTypes, Func<object?[], object, Task> handler, object state);
}
