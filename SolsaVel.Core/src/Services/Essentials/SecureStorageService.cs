/*
 * Saves and loads the app's credentials, access token, authentication context, user features and
 * user model under fixed keys. Each operation first goes to the platform SecureStorageHandler and
 * goes to FallbackSecureStorageHandler only when that handler returns an error. SetupLastChance
 * runs a write-then-read probe once and deactivates the platform handler if the probe fails, so
 * later calls get an immediate error there and land in the fallback. Load methods return default
 * when both stores fail or hold nothing, and save methods return no failure to their callers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Maui.Storage;

using SolsaVel.Core.Api.Models;

using SolsaVel.Core.Logging;
using SolsaVel.Core.WebApi.Models;

using Mvx = MvvmCross.Mvx;
using SolsaVel.Core.WebApi;

namespace SolsaVel.Core.Services.Essentials
{
    public class SecureStorageService : ISecureStorageService
    {
        /// <summary>
        /// These keys go to both handlers as they are. The fallback handler adds its own prefix.
        /// </summary>
        private const string AuthContextStorageKey = "AuthContext";

        private const string AccessTokenStorageKey = "AccessToken";

        private const string UserFeaturesStorageKey = "UserFeatures";

        private const string UserModelStorageKey = "UserModel";

        private const string EMAIL = "email";

        private const string PASSWORD = "password";

        private ISecureStorageHandler _secureStorageHandler;

        /// <summary>
        /// Resolved on first use through MvvmCross and cached. With no IoC provider it stays null
        /// and is resolved again on the next access.
        /// </summary>
        private ISecureStorageHandler SecureStorageHandler
            => _secureStorageHandler ??= Mvx.IoCProvider?.Create<SecureStorageHandler>();

        private ISecureStorageHandler _fallbackStorageHandler;

        /// <summary>
        /// Resolved lazily like the platform handler. MvvmCross supplies its IEncryptionService
        /// when building it.
        /// </summary>
        private ISecureStorageHandler FallbackStorageHandler
            => _fallbackStorageHandler ??= Mvx.IoCProvider?.Create<FallbackSecureStorageHandler>();

        /// <summary>
        /// Set before the probe runs, so a second or concurrent call returns at once instead of
        /// probing again.
        /// </summary>
        private bool _setupComplete = false;

        /// <summary>
        /// Reflects only the platform handler, so a null handler reads as Fallback.
        /// </summary>
        public SecureStorageSupport CurrentSupport => SecureStorageHandler?.IsActive == true
            ? SecureStorageSupport.Secure
            : SecureStorageSupport.Fallback;

        /// <summary>
        /// The null check comes before the flag, so when the handler cannot be resolved the flag
        /// stays false and a later call can still probe.
        /// </summary>
        public async Task SetupLastChance()
        {

            if (SecureStorageHandler == null)
            {
                Logger.Singleton.Error(nameof(SecureStorageService), "SecureStorageHandler is null, can't verify");
                return;
            }

            if (_setupComplete)
                return;

            _setupComplete = true;

            Logger.Singleton.Info(nameof(SecureStorageService), "Checking to see if SecureStorage is supported...");
            // The probe entry is written under the same key for every run and is not removed
            // afterwards.
            Exception error = await SecureStorageHandler.TrySetSecureStorageValue("TEST_KEY", "TEST_DATA");

            if (error != null)
            {
                Logger.Singleton.Warn(nameof(SecureStorageService), $"SecureStorage Test Set Failed -> {error.Message}");

                Logger.Singleton.Warn(nameof(SecureStorageService), "SecureStorage not supported. Enabling fallback");
                // Deactivating here sends every later get, set and remove straight to the
                // fallback.
                SecureStorageHandler.IsActive = false;

                return;
            }

            (string result, error) = await SecureStorageHandler.TryGetSecureStorageValue<string>("TEST_KEY");

            if (error != null)
            {
                Logger.Singleton.Warn(nameof(SecureStorageService), $"SecureStorage Test Get Failed -> {error.Message}");

                Logger.Singleton.Warn(nameof(SecureStorageService), "SecureStorage not supported. Enabling fallback");
                SecureStorageHandler.IsActive = false;

                return;
            }

            // Catches storage that accepts the write but returns something else, such as null,
            // without raising an exception.
            if (!string.Equals("TEST_DATA", result))
            {
                Logger.Singleton.Warn(nameof(SecureStorageService), $"SecureStorage Test Set/Get Failed as result returned was '{result}' and did not match expected value");

                Logger.Singleton.Warn(nameof(SecureStorageService), "SecureStorage not supported. Enabling fallback");
                SecureStorageHandler.IsActive = false;

                return;
            }

            Logger.Singleton.Info(nameof(SecureStorageService), "SecureStorage supported!");
        }

        /// <summary>
        /// All five removals run before the results are combined, so one failure does not stop the
        /// rest from being cleared.
        /// </summary>
        public bool ClearSecureStorage()
        {
            bool r1 = TryRemoveSecureStorageValue(UserModelStorageKey);
            bool r2 = TryRemoveSecureStorageValue(AuthContextStorageKey);
            bool r3 = TryRemoveSecureStorageValue(AccessTokenStorageKey);
            bool r4 = TryRemoveSecureStorageValue(EMAIL);
            bool r5 = TryRemoveSecureStorageValue(PASSWORD);

            return r1 && r2 && r3 && r4 && r5;
        }

        public Task<string> GetEmail()
            => TryGetSecureStorageValue<string>(EMAIL);

        public Task<string> GetPassword()
            => TryGetSecureStorageValue<string>(PASSWORD);

        public Task SetPassword(string password)
            => TrySetSecureStorageValue(PASSWORD, password);

        /// <summary>
        /// Email is written before password, and neither failure is reported to the caller.
        /// </summary>
        public async Task SaveCredentials(string email, string password)
        {
            await TrySetSecureStorageValue(EMAIL, email);
            await TrySetSecureStorageValue(PASSWORD, password);
        }

        public Task SaveAccessToken(TokenModel accessToken) =>
            TrySetSecureStorageValue(AccessTokenStorageKey, accessToken);

        public Task<TokenModel> LoadAccessToken() =>
            TryGetSecureStorageValue<TokenModel>(AccessTokenStorageKey);

        public Task SaveAuthenticationContext(AuthenticationContext authContext) =>
            TrySetSecureStorageValue(AuthContextStorageKey, authContext);

        public Task<AuthenticationContext> LoadAuthenticationContext() =>
            TryGetSecureStorageValue<AuthenticationContext>(AuthContextStorageKey);

        public Task SaveUserFeatures(List<BravodexFeature> currentFeatures) =>
            TrySetSecureStorageValue(UserFeaturesStorageKey, currentFeatures);

        public Task SaveUserModel(UserModel currentUser) =>
           TrySetSecureStorageValue(UserModelStorageKey, currentUser);

        public Task<List<BravodexFeature>> LoadUserFeatures() =>
            TryGetSecureStorageValue<List<BravodexFeature>>(UserFeaturesStorageKey);

        public Task<UserModel> LoadUserModel() =>
            TryGetSecureStorageValue<UserModel>(UserModelStorageKey);

        public bool ClearPassword() => TryRemoveSecureStorageValue(PASSWORD);

        /// <summary>
        /// Falls back only on an error: a missing key gives (false, null) from the platform
        /// handler, so the fallback is not asked. A null handler leaves result null, which returns
        /// false.
        /// </summary>
        private bool TryRemoveSecureStorageValue(string key)
        {
            var result = SecureStorageHandler?.TryRemoveSecureStorageValue(key);
            if (result?.error != null)
                result = FallbackStorageHandler?.TryRemoveSecureStorageValue(key);
            return result?.success ?? false;
        }

        private async Task<T> TryGetSecureStorageValue<T>(string key)
        {
            // A null handler becomes a synthetic error so the fallback is still tried.
            var result = await (SecureStorageHandler?.TryGetSecureStorageValue<T>(key) ?? Task.FromResult((default(T), new Exception())));
            if (result.error != null)
                result = await (FallbackStorageHandler?.TryGetSecureStorageValue<T>(key) ?? Task.FromResult((default(T), new Exception())));
            // If the fallback also fails, its default value is returned and the error is dropped.
            return result.value;
        }

        private async Task TrySetSecureStorageValue<T>(string key, T value)
        {
            // The fallback's own error is assigned but never read, so the caller cannot tell
            // whether either store was written.
            var result = await (SecureStorageHandler?.TrySetSecureStorageValue(key, value) ?? Task.FromResult(new Exception()));
            if (result != null)
                result = await (FallbackStorageHandler?.TrySetSecureStorageValue(key, value) ?? Task.FromResult(new Exception()));
        }
    }
}
