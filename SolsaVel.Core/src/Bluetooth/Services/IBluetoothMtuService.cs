namespace SolsaVel.Core.Bluetooth.Services;

/// <summary>
/// Negotiates the MTU when a device connects; it has nothing to call.
/// </summary>
public interface IBluetoothMtuService
{
}
