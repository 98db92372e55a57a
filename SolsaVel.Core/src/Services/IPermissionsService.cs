/*
 * Checks and requests Bluetooth and location permissions; only the Bluetooth check returns a
 * PermissionState.
 */
namespace SolsaVel.Core.Services
{
    public interface IPermissionsService
    {
        Task<PermissionState> CheckBluetoothPermission();

        Task<bool> CheckAndRequestBluetoothPermission();

        Task<bool> CheckAndRequestLocationPermission();
    }

    public enum PermissionState
    {
        Unknown, Denied, Disabled, Granted, Restricted
    }
}
