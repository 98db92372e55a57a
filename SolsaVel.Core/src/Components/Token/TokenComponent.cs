/*
 * Keeps the current access token and its parsed JWT in memory, backed by secure storage.
 * SetupLastChance loads the stored token once, UpdateAccessToken replaces it in memory and
 * storage, and Clear empties only the in-memory copy.
 */
using System.IdentityModel.Tokens.Jwt;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.WebApi.Models;

namespace SolsaVel.Core.Components.Token;

public class TokenComponent : ITokenComponent
{
    private ISecureStorageService _secureStorageService;
    private bool _setupComplete;

    public TokenComponent(ISecureStorageService secureStorageService)
    {
        _secureStorageService = secureStorageService;
        _setupComplete = false;
    }

    public TokenModel AccessToken { get; private set; }
    public JwtSecurityToken JwtToken { get; private set; }

    public async Task SetupLastChance()
    {
        if (_setupComplete) return;
        // The flag is set before the await, so a second call returns at once even while the first
        // load is still in progress or if it fails.
        _setupComplete = true;
        AccessToken = await _secureStorageService.LoadAccessToken();
        if (AccessToken != null) JwtToken = new JwtSecurityTokenHandler().ReadJwtToken(AccessToken.AccessToken);

        if (AccessToken != null) Logger.Singleton.Info(nameof(TokenComponent), "SetupLastChance Completed. Access Token found.");
        else Logger.Singleton.Info(nameof(TokenComponent), "SetupLastChance Completed. No Access Token found.");
    }

    public async Task UpdateAccessToken(TokenModel accessToken)
    {
        AccessToken = accessToken;
        // Parsing happens before saving; a token that the JWT handler cannot read throws here,
        // after AccessToken has already been replaced, and nothing is saved.
        JwtToken = new JwtSecurityTokenHandler().ReadJwtToken(AccessToken.AccessToken);
        await _secureStorageService.SaveAccessToken(accessToken);
    }

    public bool ValidateNewSessionToken(TokenModel newAccessToken, string currentUserId)
    {
        var jwtToken = new JwtSecurityTokenHandler().ReadJwtToken(newAccessToken.AccessToken);

        // Accepts the new token only if its subject claim equals the given user id; the token's
        // signature and expiry are not examined here.
        return jwtToken.Subject == currentUserId;
    }

    /// <summary>
    /// Secure storage and the setup flag are left as they are, so a later SetupLastChance does not
    /// reload the stored token.
    /// </summary>
    public void Clear()
    {
        AccessToken = null;
        JwtToken = null;
    }
}
