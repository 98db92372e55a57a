// Written from its callers (AccountService, IAccountService): the outcome of an account registration.
namespace SolsaVel.Core.Services.Models.Api
{
    public class RegisterResponse
    {
        public bool Success { get; set; }
        public bool InvalidDomain { get; set; }
        public string Warning { get; set; }
    }
}
