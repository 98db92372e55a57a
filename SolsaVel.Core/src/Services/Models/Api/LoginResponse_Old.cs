/*
 * Plain settable holder of two flags and a warning string, with no logic.
 */
namespace SolsaVel.Core.Services.Models.Api
{
    public class LoginResponse_Old
    {
        public bool Success { get; set; }
        public bool RequiresVerification { get; set; }
        public string Warning { get; set; }
    }
}
