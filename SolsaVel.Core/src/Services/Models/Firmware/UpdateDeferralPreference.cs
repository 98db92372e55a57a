/*
 * Choices for deferring an update, ranging from NextTime to Never.
 */
namespace SolsaVel.Core.Services.Models.Firmware
{
    public enum UpdateDeferralPreference
    {
        NextTime,
        NextWeek,
        NextVersion,
        Never,
    }
}
