/*
 * Holds one session with a master server. A single HttpClient is shared by the Refit IMasterApi,
 * IdpApi and QueueApi, alongside a SignalR hub connection at runnerHub. Both use a bearer JWT
 * obtained from login and password through GetAccessTokenAsync, which renews it lazily.
 * ConnectAsync first starts the hub over WebSockets without negotiation. If that fails, it
 * rebuilds the connection with negotiation, starts it again and records the server version. The
 * started hub carries the license lock and unlock calls.
 */
using VALVINOR.Extended;
using CodeContractor.FeatureManagement;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaNex.MasterConnection.Helpers;
using QLicense;
using Refit;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;

namespace ObsaNex.MasterConnection.MasterConnectors
{
    public class MasterConnector
    {
        private JwtSecurityToken _token;
        private string _login;
        private string _password;
        HttpClient _httpClient;
        private CancellationToken _connectionCancellationToken;
        private readonly IMasterApi _tokenMasterApi;

        public MasterConnector(Uri uri, string login, string password)
        {
            // Handlers are wrapped innermost first, so the diagnostics handler sees each request
            // before the optional token handler, which is given GetAccessTokenAsync.
            HttpMessageHandler messageHandler = new HttpClientHandler();

            if (RpaFeatureManager.Default.IsEnabled(Features.Auth10WithIdentityServer))
            {
                messageHandler = new HttpClientTokenHandler(GetAccessTokenAsync, messageHandler);
            }

            messageHandler = new HttpClientDiagnosticsHandler(messageHandler);

            _httpClient = new HttpClient(messageHandler) { BaseAddress = uri };

            Uri = uri;

            _login = login;
            _password = password;
            // Built for WebSockets-only use; it is not started until ConnectAsync.
            HubConnection = GetHubConnection(true);

            MasterApi = RestService.For<IMasterApi>(_httpClient);

            IdpApi = new IdpApi(_httpClient);
            QueueApi = new QueueApi(_httpClient);

            ConnectionCancellationTokenSource = new CancellationTokenSource();
            _connectionCancellationToken = ConnectionCancellationTokenSource.Token;

            // With the token handler in use, tokens are requested through a separate client that
            // lacks it. This keeps a token fetch from passing through a handler that itself calls
            // GetAccessTokenAsync. Otherwise the shared client is used.
            if (RpaFeatureManager.Default.IsEnabled(Features.Auth10WithIdentityServer))
            {
                HttpClient httpClientWithoutAuthHeader = new HttpClient() { BaseAddress = uri };
                _tokenMasterApi = RestService.For<IMasterApi>(httpClientWithoutAuthHeader);
                return;
            }

            _tokenMasterApi = RestService.For<IMasterApi>(_httpClient);
        }

        public CancellationTokenSource ConnectionCancellationTokenSource { get; set; }
        public IMasterApi MasterApi { get; }
        public IdpApi IdpApi { get; }
        public QueueApi QueueApi { get; }
        public Uri Uri { get; }
        public Version? MasterVersion { get; private set; }
        public string AccessToken  { get; private set; }
        public HubConnection HubConnection { get; private set; }

        public HubConnection GetHubConnection(bool isWebSocketConnection)
        {
            HubConnection? connection = new HubConnectionBuilder().WithUrl(Uri.OriginalString + "runnerHub",
           options =>
           {
               if (isWebSocketConnection)
               {
                   options.SkipNegotiation = true;
                   options.Transports = HttpTransportType.WebSockets;
               }
               options.AccessTokenProvider = GetAccessTokenAsync;
           })
              .WithAutomaticReconnect()
              .Build();

            connection.ServerTimeout = TimeSpan.FromSeconds(50); // default 30
            connection.KeepAliveInterval = TimeSpan.FromSeconds(25); //default 15

            return connection;
        }

        private async Task<string?> GetAccessTokenAsync()
        {
            // Renews when there is no token or it expires within one minute: a token valid to T is
            // replaced once the clock passes T minus one minute. Renewal errors are swallowed, so
            // the earlier raw token, possibly expired, or null is returned.
            if (_token == null || string.IsNullOrEmpty(_token.ToString()) || _token.ValidTo.AddMinutes(-1d) < DateTime.UtcNow)
            {
                try
                {
                    await RequestTokenAsync();
                }
                catch
                {

                }
            }

            return _token?.RawData;
        }

        public async Task RequestTokenAsync()
        {
            var formData = new LoginForm<string, string>(_login, _password);
            // The reply is parsed as a JSON object, and its access_token value is read as a JWT to
            // learn its expiry. Without that field, AccessToken becomes null while _token keeps
            // its earlier value.
            var loginResult = JObject.Parse(await _tokenMasterApi.RequestTokenAsync(formData));
            JToken? accessTokenObj = loginResult["access_token"];

            if (accessTokenObj != null)
            {
                AccessToken = accessTokenObj.ToString();
                var secureTokenHandler = new JwtSecurityTokenHandler();
                _token = secureTokenHandler.ReadJwtToken(AccessToken);
            }
            else { AccessToken = default; }
        }

        public async Task ConnectAsync()
        {
            if (HubConnection != null)
            {
                try
                {
                    // A fresh token source is created for each attempt, and the fallback start
                    // below reuses it.
                    ConnectionCancellationTokenSource = new CancellationTokenSource();
                    _connectionCancellationToken = ConnectionCancellationTokenSource.Token;
                    await HubConnection.StartAsync(_connectionCancellationToken).ConfigureAwait(false);
                    var version = await GetMasterVersionAsync();
                    MasterVersion = string.IsNullOrEmpty(version) ? null : new Version(version);
                }
                catch (Exception)
                {
                    // Any failure in the first attempt disposes the connection and retries with
                    // negotiation, including an unparsable version string. If this start also
                    // fails, the exception reaches the caller.
                    await HubConnection.DisposeAsync().ConfigureAwait(false);
                    HubConnection = GetHubConnection(false);

                    var strVersion = await GetMasterVersionAsync();
                    MasterVersion = string.IsNullOrEmpty(strVersion) ? null : new Version(strVersion);

                    await HubConnection.StartAsync(_connectionCancellationToken).ConfigureAwait(false);
                }
            }
        }

        public async Task DisconnectAsync(CancellationToken cancellationToken = default)
        {
            if (HubConnection != null)
            {
                await HubConnection.StopAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<CompetitveLicense?> LockLicenseAsync()
        {
            CompetitveLicense googleLicense = null;

            if (HubConnection == null)
                return googleLicense;

            // Needs a started hub connection. The license comes back as a JSON string, and the
            // result is null when there is no connection or the reply is empty.
            var licenseJSON = await HubConnection.InvokeAsync<string>("GetLicense");

            if (string.IsNullOrEmpty(licenseJSON))
                return googleLicense;

            googleLicense = JsonConvert.DeserializeObject<CompetitveLicense>(licenseJSON);

            return googleLicense;
        }
        public async Task UnlockLicenseAsync(CompetitveLicense license)
        {
            // Unlocking is skipped when the license has no key.
            if (string.IsNullOrEmpty(license.Key) || HubConnection == null)
                return;

            await HubConnection.InvokeAsync("UnlockLicense", license.Key);
        }
        public async Task<string?> GetMasterVersionAsync()
        {
            // Without the token handler, the bearer header is set on the shared client directly
            // from the current token, which is null before the first renewal.
            if (!RpaFeatureManager.Default.IsEnabled(Features.Auth10WithIdentityServer))
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token?.RawData);
            }

            try
            {
                return await MasterApi.GetMasterVersionAsync().ConfigureAwait(false);
            }
            catch 
            {
                // Any failure yields an empty string, which ConnectAsync turns into a null
                // MasterVersion.
                return string.Empty;
            }
        }
    }
}
