/*
 * Keys for user features; FirmwareUpdate is the only member.
 */
namespace SolsaVel.Core.Services.Models.UserFeatures
{
    public enum FeatureKey
    {
        FirmwareUpdate
    }
}
