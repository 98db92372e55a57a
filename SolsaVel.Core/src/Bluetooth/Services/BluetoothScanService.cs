/*
 * Wraps a Plugin.BLE adapter for scanning and forwards its advertised, discovered and scan-timeout
 * events, logging each one first. The adapter handlers are subscribed in the constructor and never
 * removed. StartScanning sets the mode and timeout and starts the scan on a background task,
 * returning at once. A scan failure other than cancellation is reported through the same
 * BluetoothScanTimedOut event as a real timeout. StopScanningAsync stops the adapter only when a
 * scan is running.
 */
using SolsaVel.Core.Logging;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services;

public class BluetoothScanService : IBluetoothScanService
{
	private readonly IAdapter _bluetoothAdapter;

	public event EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs> DeviceAdvertised;
	public event EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs> DeviceDiscovered;
	public event EventHandler BluetoothScanTimedOut;

	public IReadOnlyList<IDevice> DiscoveredDevices => _bluetoothAdapter.DiscoveredDevices;
	public bool IsScanning => _bluetoothAdapter?.IsScanning ?? false;

	public BluetoothScanService(IAdapter bluetoothAdapter)
	{
		_bluetoothAdapter = bluetoothAdapter;
		HookupCallbacks();
	}

	private void HookupCallbacks()
	{
		_bluetoothAdapter.DeviceAdvertised += OnDeviceAdvertised;
		_bluetoothAdapter.DeviceDiscovered += OnDeviceDiscovered;
		_bluetoothAdapter.ScanTimeoutElapsed += OnScanTimeout;
	}

	private void OnScanTimeout(object sender, EventArgs e)
	{
		Logger.Singleton.Info(nameof(BluetoothScanService), $"Scan Timed Out");
		BluetoothScanTimedOut?.Invoke(sender, e);
	}

	private void OnDeviceAdvertised(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
	{
		Logger.Singleton.Info(nameof(BluetoothScanService), $"Scan Device Advertised {e.Device?.Name} with RSSI {e.Device?.Rssi}");
		DeviceAdvertised?.Invoke(sender, e);	
	}

	private void OnDeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
	{
		Logger.Singleton.Info(nameof(BluetoothScanService), $"Scan Device Discovered {e.Device?.Name} with RSSI {e.Device?.Rssi}");
		DeviceDiscovered?.Invoke(sender, e);	
	}

	public void StartScanning(ScanMode mode = ScanMode.LowLatency, int timeoutMS = 10000, CancellationToken cancellationToken = default)
	{
		// A second call while the adapter is scanning is ignored with a warning; the running scan
		// keeps its old mode and timeout.
		if(IsScanning) {
			Logger.Singleton.Warn(nameof(BluetoothScanService), "Trying to start a scan when one already in progress");
			return;
		}

		Task.Run(async () => 
		{
			_bluetoothAdapter.ScanMode = mode;
			// Timeout is in milliseconds, so the default 10000 ends the scan after 10 seconds, and
			// the adapter's ScanTimeoutElapsed is forwarded through OnScanTimeout.
			_bluetoothAdapter.ScanTimeout = timeoutMS;
			Logger.Singleton.Info(nameof(BluetoothScanService), "Scan Starting");
			// Only devices advertising one of BravodexServiceGuids are reported.
			try
			{
				await _bluetoothAdapter.StartScanningForDevicesAsync(BluetoothConstants.BravodexServiceGuids, cancellationToken: cancellationToken);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				Logger.Singleton.Warn(nameof(BluetoothScanService), $"Scan failed: {ex.Message}");
				BluetoothScanTimedOut?.Invoke(this, EventArgs.Empty);
			}
		});
	}

	public async Task StopScanningAsync()
	{
		if(!IsScanning)
		{
			return;
		}

		Logger.Singleton.Info(nameof(BluetoothScanService), "Scan Stopping");
		await _bluetoothAdapter.StopScanningForDevicesAsync();
	}
}
