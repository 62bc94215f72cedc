/*
 * Token source that posts a user name and password as JSON to a fixed endpoint, leaving sending,
 * parsing and storing to the base class.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace ObsaNex.MasterConnection;

internal class MasterAccessTokenByApi : MasterAccessTokenBase
{
    private readonly Uri _apiRequestUri;
    private readonly string _userName;
    private readonly string _password;

    internal MasterAccessTokenByApi(HttpClient httpClient, Uri apiRequestUri, string userName, string password) : base(httpClient)
    {
        _apiRequestUri = apiRequestUri;
        _userName = userName;
        _password = password;
    }

    protected override HttpRequestMessage GetAccessTokenRequestMessage()
    {
        // Anonymous type property names are serialized as written, giving a body such as
        // {"UserName":"u","Password":"p"}.
        var content = JsonSerializer.Serialize(new { UserName = _userName, Password = _password });

        return new HttpRequestMessage(HttpMethod.Post, _apiRequestUri)
        {
            Content = new StringContent(content, Encoding.UTF8, "application/json")
        };
    }
}
