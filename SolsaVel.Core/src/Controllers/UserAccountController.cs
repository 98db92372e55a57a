/*
 * Account actions for the current user, delegated to the user account service. The current user
 * comes from the authentication service, falling back to the user saved in preferences under
 * "user_key". Actions that need an identity read that fallback value, while registration, reset
 * and resend work on an email passed in.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.Controllers;

public class UserAccountController : IUserAccountController
{
    private readonly IAuthenticationService _authenticationService;
    private readonly IUserAccountService _userAccountService;
    private readonly IPreferencesService _preferencesService;

    /// <summary>
    /// Read fresh on every access, so it follows sign-in changes without caching.
    /// </summary>
    public UserModel CurrentUser => _authenticationService.CurrentUser ?? _preferencesService.Get<UserModel>("user_key", null);

    /// <summary>
    /// With no current user the id is empty, giving "Logo - .png".
    /// </summary>
    public string LogoName => $"Logo - {CurrentUser?.ID}.png";

    public UserAccountController(IAuthenticationService authenticationService, IUserAccountService userAccountService, IPreferencesService preferencesService)
    {
        _authenticationService = authenticationService;
        _userAccountService = userAccountService;
        _preferencesService = preferencesService;
    }

    public Task<bool> DeleteAccount(string password, CancellationToken token)
    {
        // With no current user, a null email is passed to the service.
        return _userAccountService.DeleteAccount(CurrentUser?.Email, password, token);
    }

    public Task<bool> ResendVerificationEmail(string email, CancellationToken token)
    {
        return _userAccountService.ResendVerificationEmail(email, token);
    }

    public Task<bool> ResetPassword(string email, CancellationToken token)
    {
        return _userAccountService.ResetPassword(email, token);
    }

    public async Task<bool> RegisterAccount(string email, string password, string name, CancellationToken token)
    {
        return await _userAccountService.RegisterAccount(email, password, name, token);
    }

    [Obsolete("We no longer (hopefully) will use this, leaving until Sync arrives just in case")]
    public async Task<bool> KeepAlive(CancellationToken token)
    {
        // Without a current user the service is not called and false is returned.
        if (CurrentUser != null) return await _userAccountService.KeepAlive(token);

        return false;
    }
}
