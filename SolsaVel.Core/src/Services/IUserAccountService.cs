using static SolsaVel.Core.Api.Models.UserModel;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Every call takes a CancellationToken and returns only a bool. A false result therefore
    /// cannot tell a network failure from a refusal by the API. After RegisterAccount,
    /// authentication has to be set up separately. Run KeepAlive during long idle stretches so
    /// later API calls still carry a valid access token.
    /// </summary>
    public interface IUserAccountService
    {
        /// <summary>
        /// Attempts to delete the account with the api.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<bool> DeleteAccount(string username, string password, System.Threading.CancellationToken token);

        /// <summary>
        /// Attempts to register a new account with the api. Does not setup authentication.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <param name="name"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<bool> RegisterAccount(string email, string password, string name, System.Threading.CancellationToken token);

        /// <summary>
        /// Attempts to re-verify the email.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<bool> ResendVerificationEmail(string email, System.Threading.CancellationToken token);

        /// <summary>
        /// Attempts to reset the password
        /// </summary>
        /// <param name="email"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<bool> ResetPassword(string email, System.Threading.CancellationToken token);

        /// <summary>
        /// Keep the API access token alive, in the cases when the user doesn't interact with the app for over 60 minutes
        /// </summary>
        /// <returns></returns>
        Task<bool> KeepAlive(System.Threading.CancellationToken token);
    }
}
