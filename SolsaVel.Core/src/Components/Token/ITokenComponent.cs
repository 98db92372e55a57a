/*
 * Contract holding the current TokenModel and its parsed JwtSecurityToken. It can update the token
 * asynchronously, validate a new session token against a user id, and clear the token.
 */
using System.IdentityModel.Tokens.Jwt;
using SolsaVel.Core.WebApi.Models;

namespace SolsaVel.Core.Components.Token
{
    public interface ITokenComponent
    {
        public TokenModel AccessToken { get; }
        public JwtSecurityToken JwtToken { get; }

        public Task UpdateAccessToken(TokenModel accessToken);
        public bool ValidateNewSessionToken(TokenModel newAccessToken, string currentUserId);
        public void Clear();

        public Task SetupLastChance();
    }
}
