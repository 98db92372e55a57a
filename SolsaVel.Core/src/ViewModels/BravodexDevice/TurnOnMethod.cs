/*
 * How a device is turned on: Unknown, Rotate or DoubleTap.
 */
namespace SolsaVel.Core.ViewModels.BravodexDevice;

public enum TurnOnMethod
{
    Unknown,
    Rotate,
    DoubleTap
}
