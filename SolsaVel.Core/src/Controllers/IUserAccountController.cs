/*
 * Contract for account actions on CurrentUser: deleting the account with its password, resending
 * verification, resetting a password, registering and a cancellable KeepAlive, each returning
 * Task<bool>. It also exposes LogoName.
 */
using System.Threading;
using SolsaVel.Core.Api.Models;

namespace SolsaVel.Core.Controllers
{
    public interface IUserAccountController
    {
        UserModel CurrentUser { get; }
        string LogoName { get; }

        Task<bool> DeleteAccount(string password, CancellationToken token);
        Task<bool> ResendVerificationEmail(string email, CancellationToken token);
        Task<bool> ResetPassword(string email, CancellationToken token);

        Task<bool> RegisterAccount(string email, string password, string name, CancellationToken token);
        Task<bool> KeepAlive(CancellationToken token);
    }
}
