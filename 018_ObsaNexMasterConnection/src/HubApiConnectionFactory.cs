/*
 * Builds SignalR hub connections authorized by a bearer token, which is obtained by posting a user
 * name and password. Derived classes supply the hub and token endpoints. GetHubConnection pairs
 * each new connection with its own token object, which is fetched on demand through the
 * connection's access token provider. It returns both so the caller can start the connection and
 * work with the token.
 */
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace ObsaNex.MasterConnection
{
    public abstract class HubApiConnectionFactory
    {
        private readonly HttpClient _httpClient;

        protected HubApiConnectionFactory(HttpClient httpClient, Uri instanceUri, string userName, string password)
        {
            if (instanceUri is null || !instanceUri.IsAbsoluteUri)
            {
                throw new ArgumentException($"'{nameof(instanceUri)}' cannot be null or relative.", nameof(instanceUri));
            }

            ArgumentException.ThrowIfNullOrEmpty(userName);
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            InstanceUri = instanceUri;
            UserName = userName;
            Password = password;
        }

        public Uri InstanceUri { get; }
        public string UserName { get; }
        public string Password { get; }

        /// <summary>
        /// Retries every five seconds, and since elapsed time can never exceed TimeSpan.MaxValue,
        /// this policy never stops retrying.
        /// </summary>
        private static readonly IRetryPolicy DefaultRetryPolicy = new HubConnectionRetryPolicy(TimeSpan.FromSeconds(5), TimeSpan.MaxValue);
        protected abstract Uri GetHubUri();
        protected abstract Uri GetAccessTokenUri();
        protected (HubConnection Connection, IAccessToken AccessToken) GetHubConnection(HubConnectionOptions hubConnectionOptions)
        {
            // A null options argument falls back to WebSockets off, a 50 s server timeout and a 25
            // s keep-alive.
            hubConnectionOptions ??= new HubConnectionOptions();
            MasterAccessTokenByApi accessToken = new(_httpClient, GetAccessTokenUri(), UserName, Password);

            IHubConnectionBuilder builder = new HubConnectionBuilder()
                .WithUrl(GetHubUri(), options =>
                {
                    if (hubConnectionOptions.UseWebSockets)
                    {
                        // SkipNegotiation is only allowed when WebSockets is the sole transport,
                        // so both settings are applied together.
                        options.SkipNegotiation = true;
                        options.Transports = HttpTransportType.WebSockets;
                    }

                    // Whenever the connection asks for a token, this refreshes first if the token
                    // reports it isn't initialized; Value throws InvalidOperationException if no
                    // token was ever stored.
                    options.AccessTokenProvider = async () =>
                    {
                        if (!accessToken.IsInitialized)
                        {
                            await accessToken.RefreshAsync();
                        }

                        return accessToken.Value;
                    };
                });

            // When the feature flag is on, the library's default reconnect delays replace the
            // fixed five-second policy.
            if (CodeContractor.FeatureManagement.RpaFeatureManager.Default.IsEnabled(CodeContractor.FeatureManagement.Features.AWS20287_0_WEBCLIENT_AUTO_RECONNECT_DEFAULT))
            {
                builder = builder.WithAutomaticReconnect();
            }
            else
            {
                builder = builder.WithAutomaticReconnect(DefaultRetryPolicy);
            }

            HubConnection connection = builder.Build();

            connection.ServerTimeout = hubConnectionOptions.ServerTimeout;
            connection.KeepAliveInterval = hubConnectionOptions.KeepAliveInterval;

            return (connection, accessToken);
        }

        protected virtual HttpRequestMessage GetAccessTokenRequestMessage()
        {
            Uri requestUri = GetAccessTokenUri();
            // Anonymous type property names are serialized as written, giving a body such as
            // {"UserName":"u","Password":"p"}.
            var content = JsonSerializer.Serialize(new { UserName, Password });
            return new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(content, Encoding.UTF8, "application/json"),
            };
        }
    }
}
