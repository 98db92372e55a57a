/*
 * Automatic start choices, parallel to the AutoStart_* values in DeepLinkConstants.
 */
namespace SolsaVel.Core.DeepLink.Models;

public enum DeepLinkAutoStart
{
    OpenShape,
    ClosedShape,
    P2P,
    Angle,
    Floorplan,
    Target
}
