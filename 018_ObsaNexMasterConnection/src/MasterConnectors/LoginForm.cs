using Refit;

namespace ObsaNex.MasterConnection.MasterConnectors;

/// <summary>
/// The login form <see cref="MasterConnector"/> posts for a token, url-encoded as username=...&amp;password=....
/// </summary>
public sealed class LoginForm<TLogin, TPassword>
{
    public LoginForm(TLogin login, TPassword password)
    {
        Login = login;
        Password = password;
    }

    [AliasAs("username")]
    public TLogin Login { get; }

    [AliasAs("password")]
    public TPassword Password { get; }
}
