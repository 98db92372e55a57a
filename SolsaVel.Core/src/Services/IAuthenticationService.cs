/*
 * Authentication contract that exposes the current UserModel and sign-in, sign-out and change
 * events. Login takes credentials and a cancellation token and returns a LoginResponse. LogOut
 * takes forceLogout and returns a bool.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services.Models;

namespace SolsaVel.Core.Services
{
    public interface IAuthenticationService
    {
        UserModel CurrentUser { get; }

        event EventHandler DidSignIn;
        event EventHandler DidSignOut;
        event EventHandler DidChange;

        Task<bool> LogOut(bool forceLogout);
        Task<LoginResponse> LoginWithUsernamePasswordAsync(string username, string password, CancellationToken cancellationToken);
        Task SetupLastChance();
    }
}
