using System;
using System.Linq;
using MailKit.Security;
using Microsoft.Identity.Client;

namespace Activities.Email.OAuth2ConnetionHelper
{
    /// <summary>
    /// Signs in to Microsoft's identity service for IMAP access (Exchange Online) and hands the
    /// token to MailKit as an XOAUTH2 mechanism.
    /// </summary>
    public static class OAuth2ConnectionHelper
    {
        private static readonly string[] Scopes = { "https://outlook.office.com/IMAP.AccessAsUser.All" };

        /// <summary>
        /// Uses a cached account first, then the system browser, and falls back to the device code
        /// flow (its instructions are written to the console) where no browser can be opened.
        /// </summary>
        public static SaslMechanismOAuth2 GetOAuth2(string clientId, string tenantId, string email)
        {
            var app = PublicClientApplicationBuilder.Create(clientId)
                .WithTenantId(tenantId)
                .WithDefaultRedirectUri()
                .Build();

            AuthenticationResult result;
            var account = app.GetAccountsAsync().GetAwaiter().GetResult()
                .FirstOrDefault(a => string.Equals(a.Username, email, StringComparison.OrdinalIgnoreCase));
            try
            {
                result = app.AcquireTokenSilent(Scopes, account).ExecuteAsync().GetAwaiter().GetResult();
            }
            catch (MsalUiRequiredException)
            {
                try
                {
                    result = app.AcquireTokenInteractive(Scopes).WithLoginHint(email).ExecuteAsync().GetAwaiter().GetResult();
                }
                catch (MsalClientException)
                {
                    result = app.AcquireTokenWithDeviceCode(Scopes, code =>
                    {
                        Console.WriteLine(code.Message);
                        return System.Threading.Tasks.Task.CompletedTask;
                    }).ExecuteAsync().GetAwaiter().GetResult();
                }
            }

            return new SaslMechanismOAuth2(result.Account?.Username ?? email, result.AccessToken);
        }
    }
}
