/*
 * Contract for signing in and out. It covers username and password login, saved-credential login,
 * registration, resending the verification email and overriding the stored password, and it
 * exposes CurrentUser plus the DidSignIn, DidSignOut and DidChange events.
 */
using System.Threading;
using SolsaVel.Core.Api;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models;

namespace SolsaVel.Core.Controllers
{
    public interface ILoginController
    {
        UserModel CurrentUser { get; }

        event EventHandler DidSignIn;
        event EventHandler DidSignOut;
        event EventHandler DidChange;

        Task<bool> IsFirstTimeRelogin();

        Task<LoginResponse> Login(string username, string password, CancellationToken cancellationToken);

        /// <summary>
        /// forceLogout is optional and defaults to false.
        /// </summary>
        Task Logout(bool forceLogout = false);

        Task<bool> RegisterAccount(string username, string password, string name, CancellationToken cancellationToken);

        Task<bool> ResendVerificationEmail(string email, CancellationToken token);

        Task<bool> TryLoginWithSavedCredentials();

        Task ForceSetStoredPassword(string password);
    }
}
