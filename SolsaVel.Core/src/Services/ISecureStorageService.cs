/*
 * Persists login credentials, access tokens, the authentication context, user features and the
 * user model in secure storage. CurrentSupport reports whether that storage is Secure or Fallback.
 * ClearSecureStorage and ClearPassword return a bool result, unlike the async save and load calls.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.WebApi;

namespace SolsaVel.Core.Services
{
    public interface ISecureStorageService
    {
        SecureStorageSupport CurrentSupport { get; }

        Task SetupLastChance();

        /// <summary>
        /// Clear email and password but keep the account components.
        /// </summary>
        /// <returns></returns>
        bool ClearSecureStorage();

        Task<string> GetEmail();

        Task<string> GetPassword();

        Task SetPassword(string password);

        Task<WebApi.Models.TokenModel> LoadAccessToken();

        Task<AuthenticationContext> LoadAuthenticationContext();

        Task<List<BravodexFeature>> LoadUserFeatures();

        Task<UserModel> LoadUserModel();

        Task SaveAccessToken(WebApi.Models.TokenModel accessToken);

        Task SaveAuthenticationContext(AuthenticationContext authContext);

        Task SaveCredentials(string email, string password);

        Task SaveUserFeatures(List<BravodexFeature> currentFeatures);

        Task SaveUserModel(UserModel currentUser);

        public bool ClearPassword();
    }

    /// <summary>
    /// The two kinds of storage backing that CurrentSupport can report: Secure or Fallback.
    /// </summary>
    public enum SecureStorageSupport
    {
        Secure, Fallback
    }
}
