/*
 * A message handler that adds a Bearer Authorization header to each outgoing request, asking the
 * token provider for a token before every send. The header object is cached and rebuilt only when
 * the token text changes. A null token stops the request with InvalidOperationException before
 * anything is sent.
 */
using System.Net.Http.Headers;

namespace VALVINOR.Extended;

public class HttpClientTokenHandler : DelegatingHandler
{
    private readonly Func<Task<string>> _accessTokenProvider;
    private AuthenticationHeaderValue? _cachedAuthorizationHeader;

    /// <summary>
    /// Uses a new HttpClientHandler as the next handler in the pipeline.
    /// </summary>
    public HttpClientTokenHandler(Func<Task<string>> accessTokenProvider)
        : this(accessTokenProvider, new HttpClientHandler())
    {
    }

    public HttpClientTokenHandler(Func<Task<string>> accessTokenProvider, HttpMessageHandler innerHandler)
    {
        _accessTokenProvider = accessTokenProvider ?? throw new ArgumentNullException(nameof(accessTokenProvider));
        InnerHandler = innerHandler ?? throw new ArgumentNullException(nameof(innerHandler));
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var token = await _accessTokenProvider();
        if (token == null)
        {
            throw new InvalidOperationException("Failed to get authentication token.");
        }

        // Example: tokens A, A, B from three sends build a header on the first and third sends and
        // reuse the first one on the second.
        var header = _cachedAuthorizationHeader;
        if (header == null || header.Parameter != token)
        {
            header = new AuthenticationHeaderValue("Bearer", token);
            _cachedAuthorizationHeader = header;
        }

        request.Headers.Authorization = header;

        return await base.SendAsync(request, cancellationToken);
    }
}
