/*
 * Times each call passing through an HttpClient handler chain. One stopwatch starts before the
 * request body is read and a second just before the request goes to the inner handler. The
 * response body is read as a string before the response is returned unchanged.
 */
using System.Diagnostics;

namespace ObsaNex.MasterConnection.Helpers;

[DebuggerStepThrough]
public class HttpClientDiagnosticsHandler : DelegatingHandler
{
    public HttpClientDiagnosticsHandler(HttpMessageHandler innerHandler) : base(
        innerHandler)
    {
    }

    public HttpClientDiagnosticsHandler() : base()
    {
    }


    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var totalElapsedTime = Stopwatch.StartNew();
        if (request.Content != null)
        {
            await request.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        var responseElapsedTime = Stopwatch.StartNew();
        var response = await base.SendAsync(request, cancellationToken);
        if (response.Content != null)
        {
            await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        responseElapsedTime.Stop();

        totalElapsedTime.Stop();

        return response;
    }
}
