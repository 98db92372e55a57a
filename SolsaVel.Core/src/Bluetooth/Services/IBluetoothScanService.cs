/*
 * Contract for BLE scanning. It raises events for advertised and discovered devices and for scan
 * timeouts, and exposes IsScanning and DiscoveredDevices.
 */
using System.Threading;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothScanService
    {
        event EventHandler<DeviceEventArgs> DeviceAdvertised;
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler BluetoothScanTimedOut;

        IReadOnlyList<IDevice> DiscoveredDevices { get; }

        bool IsScanning { get; }

        /// <summary>
        /// This method returns void, unlike StopScanningAsync. The defaults are ScanMode.LowPower
        /// and a 10000 ms timeout, which is ten seconds.
        /// </summary>
        void StartScanning(ScanMode mode = ScanMode.LowPower, int timeoutMS = 10000, CancellationToken cancellationToken = default);
        Task StopScanningAsync();
    }
}
