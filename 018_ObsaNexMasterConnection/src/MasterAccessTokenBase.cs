/*
 * Fetches a bearer token over HTTP and keeps its value and validity window. Subclasses only build
 * the request. RefreshAsync sends it, fails on a non-success status or a missing access_token, and
 * reads the validity window from the JWT itself before storing all three values. Value, ValidFrom
 * and ValidTo throw until a refresh has succeeded, and again after Deinitialize.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Principal;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaNex.MasterConnection;

internal abstract class MasterAccessTokenBase : IAccessToken, IDisposable
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Allows one refresh at a time; concurrent callers queue and each sends its own request in
    /// turn.
    /// </summary>
    private readonly SemaphoreSlim _refreshSemaphore;

    private string? _value;
    private DateTimeOffset? _validFrom;
    private DateTimeOffset? _validTo;

    public MasterAccessTokenBase(HttpClient httpClient)
    {
        _httpClient = httpClient;
        _refreshSemaphore = new SemaphoreSlim(1, 1);
    }

    [MemberNotNullWhen(true, nameof(_value), nameof(_validFrom), nameof(_validTo))]
    public bool IsInitialized { get; }

    public string Value => _value ?? throw new InvalidOperationException("Token wasn't initialized.");

    public DateTimeOffset ValidFrom => _validFrom ?? throw new InvalidOperationException("Token wasn't initialized.");

    public DateTimeOffset ValidTo => _validTo ?? throw new InvalidOperationException("Token wasn't initialized.");

    /// <summary>
    /// Clears the stored token so the getters throw again until the next successful refresh.
    /// </summary>
    public void Deinitialize()
    {
        _value = null;
        _validFrom = null;
        _validTo = null;

    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        await _refreshSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            using (HttpRequestMessage requestMessage = GetAccessTokenRequestMessage())
            {
                // When the token reports it's initialized, the current value is also sent as a
                // bearer header along with the request body.
                if (IsInitialized)
                {
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Value);
                }

                using (HttpResponseMessage responseMessage = await GetResponseAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    var responseContent = await ParseResponseAsync(responseMessage.Content, cancellationToken).ConfigureAwait(false);
                    // A null body or a blank access_token throws before any field changes, so an
                    // earlier token stays in place.
                    if (string.IsNullOrWhiteSpace(responseContent?.AccessToken))
                    {
                        throw new InvalidOperationException("Invalid token response from master server.");
                    }

                    (string accessToken, DateTimeOffset validFrom, DateTimeOffset validTo) = ParseJwtToken(responseContent.AccessToken);
                    _value = accessToken;
                    _validFrom = validFrom;
                    _validTo = validTo;
                }
            }
        }
        finally
        {
            _refreshSemaphore.Release();
        }
    }

    private async Task<HttpResponseMessage> GetResponseAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken)
    {
        // ResponseHeadersRead returns once the headers arrive, so the body is read later and the
        // response must stay undisposed until parsing ends; the caller's using block takes care of
        // that.
        HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        try
        {
            responseMessage.EnsureSuccessStatusCode();
        }
        catch (HttpRequestException ex)
        {
            // On a failure status, the body text is added to the new exception's message and the
            // original exception is kept as its inner exception; the response is disposed before
            // the error leaves.
            try
            {
                string responseMessageContent = await responseMessage.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                throw new HttpRequestException($"Token request error. Message: {responseMessageContent}", ex);
            }
            finally
            {
                responseMessage.Dispose();
            }
        }
        return responseMessage;
    }

    private async Task<AccessTokenApiResponse?> ParseResponseAsync(HttpContent httpContent, CancellationToken cancellationToken)
    {
        return await httpContent.ReadFromJsonAsync<AccessTokenApiResponse>(
            cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    private (string Token, DateTimeOffset ValidFrom, DateTimeOffset ValidTo) ParseJwtToken(string accessToken)
    {
        // ReadJwtToken decodes the token without checking its signature; only its validity window
        // is taken, and the string is stored unchanged.
        JwtSecurityToken jwt = new JwtSecurityTokenHandler().ReadJwtToken(accessToken);
        return (accessToken, jwt.ValidFrom, jwt.ValidTo);
    }

    protected abstract HttpRequestMessage GetAccessTokenRequestMessage();

    public void Dispose()
    {
        // This also disposes the HttpClient passed to the constructor, so that client can't be
        // used afterward.
        _refreshSemaphore?.Dispose();
        _httpClient?.Dispose();
    }

    private sealed class AccessTokenApiResponse
    {
        [JsonPropertyName("access_token")]
        public string? AccessToken { get; set; }
    }
}
