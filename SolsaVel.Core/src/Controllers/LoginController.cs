/*
 * Drives sign-in and sign-out by coordinating the authentication, account, device, secure-storage
 * and preferences services. Saved credentials in secure storage support automatic re-login, and
 * the stored password is cleared after every attempt. A successful login refreshes device modules
 * from the cloud. Logout tears down the authentication session, the device state and the cached
 * user preference in that order. The controller's events subscribe handlers directly on the
 * authentication service, so that service raises them.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using MvvmCross;
using System;
using System.Collections.Generic;
using SolsaVel.Core.Components.Token;
using SolsaVel.Core.Logging;
using System.IdentityModel.Tokens.Jwt;
using MvvmCross.Navigation;
using SolsaVel.Core.ViewModels.Account;

namespace SolsaVel.Core.Controllers
{
    public class LoginController : ILoginController
    {
        private readonly ISecureStorageService _secureStorageService;
        private readonly IUserAccountService _userAccountService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IUserDeviceService _userDeviceService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPreferencesService _preferencesService;
        private readonly ITokenComponent _tokenComponent;

        /// <summary>
        /// One lock per event, so adding or removing a handler on one event does not wait on the
        /// others. The locks only serialize subscriptions made through this controller.
        /// </summary>
        private object didSignInLock = new object();
        private object didSignOutLock = new object();
        private object didChangeLock = new object();

        /// <summary>
        /// Prefers the authentication service's live user. It falls back to the user cached under
        /// "user_key" when the service or its user is null, which is the entry Logout removes.
        /// </summary>
        public UserModel CurrentUser => _authenticationService?.CurrentUser ?? _preferencesService.Get<UserModel>("user_key", null);

        /// <summary>
        /// No handler list is kept here: handlers are attached to the authentication service's
        /// event and are raised from there.
        /// </summary>
        public event System.EventHandler DidSignIn
        {
            add
            {
                lock (didSignInLock)
                {
                    _authenticationService.DidSignIn += value;
                }
            }
            remove
            {
                lock (didSignInLock)
                {
                    _authenticationService.DidSignIn -= value;
                }
            }
        }

        public event System.EventHandler DidSignOut
        {
            add
            {
                lock (didSignOutLock)
                {
                    _authenticationService.DidSignOut += value;
                }
            }
            remove
            {
                lock (didSignOutLock)
                {
                    _authenticationService.DidSignOut -= value;
                }
            }
        }

        public event System.EventHandler DidChange
        {
            add
            {
                lock (didChangeLock)
                {
                    _authenticationService.DidChange += value;
                }
            }
            remove
            {
                lock (didChangeLock)
                {
                    _authenticationService.DidChange -= value;
                }
            }
        }

        public LoginController(ISecureStorageService secureStorageService, 
            IUserAccountService userAccountService,
            IAuthenticationService authenticationService,
            IUserDeviceService userDeviceService,
            IMvxNavigationService navigationService,
            IPreferencesService preferencesService,
            ITokenComponent tokenComponent)
        {
            _secureStorageService = secureStorageService;
            _userAccountService = userAccountService;
            _authenticationService = authenticationService;
            _userDeviceService = userDeviceService;
            _navigationService = navigationService;
            _preferencesService = preferencesService;
            _tokenComponent = tokenComponent;
        }

        /// <summary>
        /// True only when a password is saved but no JWT is held, for example after a restart that
        /// kept the credentials but not the token. With no saved password the result is always
        /// false.
        /// </summary>
        public async Task<bool> IsFirstTimeRelogin()
        {
            var password = await _secureStorageService.GetPassword();
            if (!string.IsNullOrEmpty(password))
            {
                var token = _tokenComponent.JwtToken;
                if(token == null)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<bool> TryLoginWithSavedCredentials()
        {
            // Check to see if we have any credentials to log in with
            Logger.Singleton.Info(nameof(LoginController), "Checking for stored credentials...");
            var password = await _secureStorageService.GetPassword();
            if (!string.IsNullOrEmpty(password))
            {
                // Log in with the first set we find
                Logger.Singleton.Info(nameof(LoginController), $"Trying to Log in with found cached credentials");
                // A default CancellationToken can never signal cancellation, so the automatic
                // login and the module refresh run to completion.
                var cts = new CancellationToken();
                var username = await _secureStorageService.GetEmail();
                var response = await Login(username, password, cts);
                bool success = response == LoginResponse.Success;
                if (success)
                {
                    Logger.Singleton.Info(nameof(LoginController), $"Successfully auto-logged in with cached credentials");
                }
                else
                {
                    Logger.Singleton.Info(nameof(LoginController), $"Failed to auto-login with cached credentials");
                    // On failure the user is sent to the re-authentication screen before the saved
                    // password is cleared below. A later call therefore finds no credentials and
                    // returns false.
                    await _navigationService.Navigate<ReauthViewModel>();
                }
                // Delete the credentials after trying them, regardless of success
                _secureStorageService.ClearPassword();
                return success;
            }
            Logger.Singleton.Info(nameof(LoginController), $"No cached credentials found, skipping auto-login");
            return false;
        }

        /// <summary>
        /// Used both for interactive sign-in and by TryLoginWithSavedCredentials, which treats only
        /// LoginResponse.Success as success.
        /// </summary>
        public async Task<LoginResponse> Login(string username, string password, CancellationToken cancellationToken)
        {
            var result = await _authenticationService.LoginWithUsernamePasswordAsync(username, password, cancellationToken);

            // Modules are refreshed only after a successful login. An exception from the refresh
            // propagates to the caller even though authentication itself succeeded.
            if (result == LoginResponse.Success)
                await _userDeviceService.RefreshModulesFromCloud(cancellationToken);

            return result;
        }

        /// <summary>
        /// The service logout runs first. Clearing the device state and removing "user_key"
        /// afterwards means CurrentUser no longer falls back to a cached user.
        /// </summary>
        public async Task Logout(bool forceLogout)
        {
            await _authenticationService.LogOut(forceLogout);
            _userDeviceService.Cleardown();
            _preferencesService.Remove("user_key");
            Logger.Singleton.Info("LoginController", $"Logged Out");
        }

        public async Task<bool> RegisterAccount(string username, string password, string name, CancellationToken cancellationToken)
        {
            return await _userAccountService.RegisterAccount(username, password, name, cancellationToken);
        }

        /// <summary>
        /// Returns the service task directly without awaiting, so any failure surfaces when the
        /// caller awaits it.
        /// </summary>
        public Task<bool> ResendVerificationEmail(string email, CancellationToken token)
        {
            return _userAccountService.ResendVerificationEmail(email, CancellationToken.None);
        }

        /// <summary>
        /// Writes the password that IsFirstTimeRelogin and TryLoginWithSavedCredentials later read
        /// from secure storage.
        /// </summary>
        public Task ForceSetStoredPassword(string password)
        {
            return _secureStorageService.SetPassword(password);
        }
    }
}
