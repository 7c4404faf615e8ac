using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace AlsaLix.Interfaces
{
    /// <summary>
    /// Signs in through the platform's sign-in page; each platform head implements it.
    /// </summary>
    public interface IAuthenticator
    {
        Task<AuthenticationResult> Authenticate(string authority, string resource, string clientId, string returnUri);
    }
}
