using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ObsaNex.MasterConnection;

/// <summary>
/// Represents options for a <see cref="HubConnection"/>.
/// </summary>
/// <param name="ConnectionUri">URI of the SignalR server.</param>
/// <param name="UseWebSockets">Specifies whether attempt to use WebSockets without negotiation.</param>
/// <param name="ServerTimeout">Timespan that specified how long server waits for client responses and treats the client disconnected if no response was received.</param>
/// <param name="KeepAliveInterval">Timespan that specified how often client pings the server to prevent connection closing due to inactivity.</param>
/// <param name="AccessTokenProvider">Function that retrieves a new access token used for request authorization.</param>
public sealed record HubConnectionFactoryOptions
{
    /// <summary>
    /// Defaults keep the server timeout at twice the keep-alive: 50 s against 25 s.
    /// </summary>
    public HubConnectionFactoryOptions()
    {
        ServerTimeout = TimeSpan.FromSeconds(50);
        KeepAliveInterval = TimeSpan.FromSeconds(25);
    }

    /// <summary>
    /// Used by with-expressions. SetsRequiredMembers lets it compile without assigning
    /// ConnectionUri, which is copied through the backing field, so the init check is not run
    /// again.
    /// </summary>
    [SetsRequiredMembers]
    private HubConnectionFactoryOptions(HubConnectionFactoryOptions original)
    {
        _connectionUri = original._connectionUri;
        UseWebSockets = original.UseWebSockets;
        ServerTimeout = original.ServerTimeout;
        KeepAliveInterval = original.KeepAliveInterval;
        AccessTokenProvider = original.AccessTokenProvider;
        RetryPolicy = original.RetryPolicy;
    }

    /// <summary>
    /// Backing field lets the init accessor validate a value before storing it.
    /// </summary>
    private readonly Uri _connectionUri;

    /// <summary>
    /// Gets a URI of the SignalR server.
    /// </summary>
    /// <exception cref="ArgumentException"><paramref name="value"/> is null or relative.</exception>
    public required Uri ConnectionUri
    {
        get => _connectionUri;
        // Tells the compiler the field is non-null once init has run, matching the required
        // modifier.
        [MemberNotNull(nameof(_connectionUri))]
        init
        {
            // Null and relative values both throw ArgumentException; an explicit null assignment
            // reaches this check despite the required modifier.
            if (value is null || !value.IsAbsoluteUri)
            {
                throw new ArgumentException("URI cannot be null or relative.", nameof(value));
            }

            _connectionUri = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether to attempt to use WebSockets without negotiation.
    /// </summary>
    public bool UseWebSockets { get; init; }

    /// <summary>
    /// Gets the period of time the server will wait without receiving a message from the client before it considers the connection dropped.
    /// Ensure that the server <see cref="TimeSpan"/> is at least double the keep-alive interval.
    /// </summary>
    public TimeSpan ServerTimeout { get; init; }

    /// <summary>
    /// Gets the interval at which the client pings the server to determine its state.
    /// The timespan used to configure the interval at which the client pings the server to prevent inactivity related disconnections.
    /// Ensure to set the server notion of connection timeout to a value double the keep-alive interval.
    /// </summary>
    public TimeSpan KeepAliveInterval { get; init; }

    /// <summary>
    /// Gets a function that retrieves a new access token used for request authorization.   
    /// </summary>
    /// <remarks><see cref="HubConnection"/> uses the returned token in the <c><see cref="AuthenticationHeaderValue"/> (<see cref="AuthenticationHeaderValue.Scheme"/> = <c>"Bearer"</c>, <see cref="AuthenticationHeaderValue.Parameter"/> = <see cref="Task{TResult}.Result">result</see>)</c> header.</remarks>
    public Func<Task<string?>>? AccessTokenProvider { get; init; }

    /// <summary>
    /// Gets a policy to use to determine if/when to restart a canceled connection.
    /// </summary>
    public IRetryPolicy? RetryPolicy { get; init; }
}
