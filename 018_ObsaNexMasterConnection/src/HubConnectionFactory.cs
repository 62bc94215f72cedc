/*
 * Builds SignalR hub connections authorized by a bearer token, which is obtained by posting a
 * machine identifier as a form field. Derived classes supply the hub and token endpoints.
 * GetHubConnection creates a fresh token object per connection, which the connection's access
 * token provider fills on demand. A feature flag picks the reconnect policy, and the timeouts come
 * from the given options or their defaults.
 */
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace ObsaNex.MasterConnection
{
    public abstract class HubConnectionFactory
    {
        private readonly HttpClient _httpClient;

        protected HubConnectionFactory(HttpClient httpClient, Uri instanceUri, string machineId)
        {
            if (instanceUri is null || !instanceUri.IsAbsoluteUri)
            {
                throw new ArgumentException($"'{nameof(instanceUri)}' cannot be null or relative.", nameof(instanceUri));
            }

            // Null, empty and whitespace-only identifiers are rejected because the value becomes
            // the form field of the token request.
            if (string.IsNullOrWhiteSpace(machineId))
            {
                throw new ArgumentException($"'{nameof(machineId)}' cannot be null or whitespace.", nameof(machineId));
            }

            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            InstanceUri = instanceUri;
            MachineId = machineId;
        }

        public Uri InstanceUri { get; }
        public string MachineId { get; }

        /// <summary>
        /// Five seconds between attempts with no time limit: RetryContext.ElapsedTime can't exceed
        /// TimeSpan.MaxValue, so NextRetryDelay never returns null.
        /// </summary>
        private static readonly IRetryPolicy DefaultRetryPolicy = new HubConnectionRetryPolicy(TimeSpan.FromSeconds(5), TimeSpan.MaxValue);
        protected abstract Uri GetHubUri();
        protected abstract Uri GetAccessTokenUri();
        protected (HubConnection Connection, IAccessToken AccessToken) GetHubConnection(HubConnectionOptions hubConnectionOptions)
        {
            hubConnectionOptions ??= new HubConnectionOptions();
            MasterAccessToken accessToken = new(_httpClient, GetAccessTokenUri(), MachineId);

            IHubConnectionBuilder builder = new HubConnectionBuilder()
                .WithUrl(GetHubUri(), options =>
                {
                    if (hubConnectionOptions.UseWebSockets)
                    {
                        // SkipNegotiation is only valid when WebSockets is the sole transport, so
                        // both are set together.
                        options.SkipNegotiation = true;
                        options.Transports = HttpTransportType.WebSockets;
                    }

                    options.AccessTokenProvider = async () =>
                    {
                        if (!accessToken.IsInitialized)
                        {
                            await accessToken.RefreshAsync();
                        }

                        return accessToken.Value;
                    };
                });

            if (CodeContractor.FeatureManagement.RpaFeatureManager.Default.IsEnabled(CodeContractor.FeatureManagement.Features.AWS20287_0_WEBCLIENT_AUTO_RECONNECT_DEFAULT))
            {
                builder = builder.WithAutomaticReconnect();
            }
            else
            {
                // Without the flag, the shared fixed-delay policy is used, so reconnect attempts
                // continue indefinitely.
                builder = builder.WithAutomaticReconnect(DefaultRetryPolicy);
            }

            HubConnection connection = builder.Build();

            // With the defaults, the 50 s server timeout is twice the 25 s keep-alive interval.
            connection.ServerTimeout = hubConnectionOptions.ServerTimeout;
            connection.KeepAliveInterval = hubConnectionOptions.KeepAliveInterval;

            return (connection, accessToken);
        }

        protected virtual HttpRequestMessage GetAccessTokenRequestMessage()
        {
            const string tokenKey = "machinekey";

            // The identifier is percent-encoded, so "a b&c" becomes machinekey=a%20b%26c.
            var content = $"{tokenKey}={Uri.EscapeDataString(MachineId)}";

            return new HttpRequestMessage(HttpMethod.Post, GetAccessTokenUri())
            {
                Content = new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded")
            };
        }
    }
}
