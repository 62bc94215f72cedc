using Refit;

namespace ObsaNex.MasterConnection.MasterConnectors;

/// <summary>
/// The Master server's REST calls made through Refit, relative to the server's address.
/// </summary>
public interface IMasterApi
{
    /// <summary>
    /// Posts the login form; the answer is JSON with the JWT in <c>access_token</c>.
    /// </summary>
    [Post("/api/Token")]
    Task<string> RequestTokenAsync([Body(BodySerializationMethod.UrlEncoded)] LoginForm<string, string> loginForm);

    /// <summary>
    /// The server's version as text, e.g. 1.0.0.
    /// </summary>
    [Get("/api/Version")]
    Task<string> GetMasterVersionAsync();
}
