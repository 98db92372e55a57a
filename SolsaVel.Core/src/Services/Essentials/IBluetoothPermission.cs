/*
 * Checks and requests Bluetooth permission, returning MAUI PermissionStatus values asynchronously.
 */
using Microsoft.Maui.ApplicationModel;

namespace SolsaVel.Core.Services.Essentials
{
    public interface IBluetoothPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }
}
