/*
 * Wraps a SignalR HubConnection behind the IHubConnection interface and records the server URI it
 * was built for. State, lifecycle calls, hub invocations and handler registration are forwarded
 * straight to the inner connection. The events are pass-throughs, so handlers added here are
 * stored on the inner connection itself. Disposing the wrapper disposes the connection.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaNex.MasterConnection;

public class HubConnectionWrapper : IHubConnection, IAsyncDisposable
{
    private bool _disposed;

    public HubConnectionWrapper(HubConnection hubConnection, Uri serverUri)
    {
        Connection = hubConnection ?? throw new ArgumentNullException(nameof(hubConnection));
        ServerUri = serverUri ?? throw new ArgumentNullException(nameof(serverUri));
    }

    public Uri ServerUri { get; }

    public HubConnectionState State => Connection.State;

    protected HubConnection Connection { get; }

    /// <summary>
    /// Add and remove go directly to the inner connection's event, so a removal must pass the same
    /// delegate instance that was added.
    /// </summary>
    public event Func<Exception?, Task> Closed
    {
        add => Connection.Closed += value;
        remove => Connection.Closed -= value;
    }
    public event Func<string?, Task> Reconnected
    {
        add => Connection.Reconnected += value;
        remove => Connection.Reconnected -= value;
    }
    public event Func<Exception?, Task> Reconnecting
    {
        add => Connection.Reconnecting += value;
        remove => Connection.Reconnecting -= value;
    }

    public Task StartAsync(CancellationToken cancellationToken = default)
    {
        return Connection.StartAsync(cancellationToken);
    }

    public Task StopAsync(CancellationToken cancellationToken = default)
    {
        return Connection.StopAsync(cancellationToken);
    }

    /// <summary>
    /// The invoke, send and On methods are virtual so a subclass can intercept hub traffic while
    /// still reaching the inner connection through the protected Connection property.
    /// </summary>
    public virtual Task<object?> InvokeCoreAsync(string methodName, Type returnType, object?[] args, CancellationToken cancellationToken = default)
    {
        return Connection.InvokeCoreAsync(methodName, returnType, args, cancellationToken);
    }

    public virtual Task SendCoreAsync(string methodName, object?[] args, CancellationToken cancellationToken = default)
    {
        return Connection.SendCoreAsync(methodName, args, cancellationToken);
    }

    public virtual IDisposable On(string methodName, Type[] parameterTypes, Func<object?[], object, Task> handler, object state)
    {
        return Connection.On(methodName, parameterTypes, handler, state);
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsync(true).ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeAsync(bool disposing)
    {
        // A repeated call returns at once without touching the connection again.
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            await Connection.DisposeAsync().ConfigureAwait(false);
        }

        _disposed = true;
    }
}
