using System;
using System.Threading.Tasks;
using AlsaLix.Interfaces;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.IdentityModel.Clients.ActiveDirectory.Extensibility;

namespace AlsaLix.Head
{
    /// <summary>
    /// Signs in through ADAL with the phone's sign-in page, in ADAL's default shared cache, so the
    /// API sign-in after the directory one comes from the cache, and Logout (which clears that cache)
    /// makes the next sign-in ask for the account again. Failures propagate: LoginViewModel shows them.
    /// </summary>
    public class Authenticator : IAuthenticator
    {
        readonly IHttpClientFactory http;
        readonly ICustomWebUi webUi;

        public Authenticator(IHttpClientFactory http, ICustomWebUi webUi)
        {
            this.http = http;
            this.webUi = webUi;
        }

        public Task<AuthenticationResult> Authenticate(string authority, string resource, string clientId, string returnUri)
        {
            var context = new AuthenticationContext(authority, false, TokenCache.DefaultShared, http);
            return context.AcquireTokenAsync(resource, clientId, new Uri(returnUri), new PlatformParameters(PromptBehavior.Auto, webUi));
        }
    }
}
