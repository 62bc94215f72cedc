/*
 * Token source that posts the machine identifier to a fixed endpoint as a URL-encoded form field
 * named machinekey; fetching, parsing and storing the token are left to the base class.
 */
using System;
using System.Net.Http;
using System.Text;

namespace ObsaNex.MasterConnection;

internal sealed class MasterAccessToken : MasterAccessTokenBase
{
    private readonly Uri _apiRequestUri;
    private readonly string _machineId;

    internal MasterAccessToken(HttpClient httpClient, Uri apiRequestUri, string machineId) : base(httpClient)
    {
        _apiRequestUri = apiRequestUri;
        _machineId = machineId;
    }

    protected override HttpRequestMessage GetAccessTokenRequestMessage()
    {
        const string tokenKey = "machinekey";

        // EscapeDataString keeps characters such as & or = from splitting the form body.
        var content = $"{tokenKey}={Uri.EscapeDataString(_machineId)}";

        return new HttpRequestMessage(HttpMethod.Post, _apiRequestUri)
        {
            Content = new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded")
        };
    }
}
