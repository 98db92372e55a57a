/*
 * Mutable options for one BLE connection attempt: scan and retry flags, the target device,
 * reconnect permission, and timeouts in seconds (60 for scanning, 30 for connecting by default).
 */
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services;

public class BLEConnectionSettings
{
	public bool RestartScan { get; set; } = false;
	public bool RetryOnBLEStateChange { get; set; } = false;
	public Api.Models.BravodexModule Device { get; set; } = null;
	public IDevice NativeDevice { get; set; } = null;
	public bool AllowReconnect { get; set; } = true;
	public int ScanTimeoutSeconds { get; set; } = 60;
	public int ConnectionTimeoutSeconds { get; set; } = 30;

	public BLEConnectionSettings()
	{
	}
}
