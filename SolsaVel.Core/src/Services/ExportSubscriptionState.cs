/*
 * Export entitlement states. Only Granted lets GetExportSubscriptionState skip the subscription
 * screen.
 */
namespace SolsaVel.Core.Services
{
    public enum ExportSubscriptionState
    {
        None = 0,
        Granted = 1,
        Expired = 2,
    }
}
