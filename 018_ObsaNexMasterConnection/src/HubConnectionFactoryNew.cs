/*
 * Creates a SignalR hub connection purely from the settings in HubConnectionFactoryOptions and
 * returns it wrapped in HubConnectionWrapper, which keeps the server URI alongside it. No token
 * fetching happens here; authorization comes entirely from the supplied token provider.
 */
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using System;

namespace ObsaNex.MasterConnection;

public sealed class HubConnectionFactoryNew : IHubConnectionFactory
{
    public IHubConnection CreateConnection(HubConnectionFactoryOptions factoryOptions)
    {
        ArgumentNullException.ThrowIfNull(factoryOptions);

        HubConnectionBuilder builder = new();
        builder.WithUrl(factoryOptions.ConnectionUri, httpOptions =>
        {
            if (factoryOptions.UseWebSockets)
            {
                httpOptions.SkipNegotiation = true;
                httpOptions.Transports = HttpTransportType.WebSockets;
            }

            httpOptions.AccessTokenProvider = factoryOptions.AccessTokenProvider;
        });

        // With no retry policy, the connection gets no automatic reconnect and stays closed after
        // a drop.
        if (factoryOptions.RetryPolicy is not null)
        {
            builder.WithAutomaticReconnect(factoryOptions.RetryPolicy);
        }

        HubConnection connection = builder.Build();
        connection.ServerTimeout = factoryOptions.ServerTimeout;
        connection.KeepAliveInterval = factoryOptions.KeepAliveInterval;

        return new HubConnectionWrapper(connection, factoryOptions.ConnectionUri);
    }
}
