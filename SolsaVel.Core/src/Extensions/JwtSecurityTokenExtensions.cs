using System.IdentityModel.Tokens.Jwt;

namespace SolsaVel.Core.Extensions;

public static class JwtSecurityTokenExtensions
{
    /// <summary>
    /// The token counts as due for refresh after 66% of its lifetime.
    /// </summary>
    private const double EarlyTokenRefreshFactor = 0.66;

    /// <summary>
    /// Determines if the specified access token is expired or is nearing expiry.
    /// </summary>
    /// <param name="securityToken">token</param>
    /// <param name="currentDateTime">time to check</param>
    /// <returns><see langword="true"/> if expiry otherwise <see langword="false"/></returns>
    /// <remarks>
    /// Nearing expiry is determined by accepting a 66% mark on the life of a token before expiry.
    /// If the lifetime of a token is ten minutes, the mark to act upon would be at 6.6 minutes.
    /// </remarks>
    public static bool IsAccessTokenExpiredOrNearingExpiry(this JwtSecurityToken securityToken, DateTime currentDateTime)
    {
        // currentDateTime is compared by ticks without regard to its Kind, so it must be a UTC
        // time to match these values.
        var tokenExpirationTime = securityToken.ValidTo.ToUniversalTime();
        var tokenIssueTime = securityToken.ValidFrom.ToUniversalTime();
        var lifetime = new TimeSpan(tokenExpirationTime.Ticks - tokenIssueTime.Ticks);
        // For a token issued at 12:00:00 that expires at 12:10:00, the mark is 6.6 minutes later,
        // at 12:06:36. Floor keeps whole ticks.
        var earlyExpirationTime = tokenIssueTime.AddTicks((long) Math.Floor(lifetime.Ticks * EarlyTokenRefreshFactor));
        // Strictly greater, so the exact moment of the mark still counts as fresh.
        return currentDateTime > earlyExpirationTime;
    }

    /// <summary>
    /// Determines if the specified access token is expired.
    /// </summary>
    /// <param name="securityToken">token</param>
    /// <param name="currentDateTime">time to check</param>
    /// <returns><see langword="true"/> if expiry otherwise <see langword="false"/></returns>
    public static bool IsAccessTokenExpired(this JwtSecurityToken securityToken, DateTime currentDateTime)
    {
        var expirationTime = securityToken.ValidTo.ToUniversalTime();
        return currentDateTime > expirationTime;
    }
}
