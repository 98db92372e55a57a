/*
 * Has three underlying values; Success, Failed and UnableToDetermineUser alias Granted, Used and
 * None.
 */
namespace SolsaVel.Core.Services.Models.Api
{
    public enum FreeTrialStatus
    {
        Granted, Used, None, Success = Granted, Failed = Used, UnableToDetermineUser = None
    }
}
