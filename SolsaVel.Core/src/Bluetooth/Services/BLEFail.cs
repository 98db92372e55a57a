namespace SolsaVel.Core.Bluetooth.Services;

/// <summary>
/// Why BluetoothService could not connect, or lost its connection.
/// </summary>
public enum BLEFail
{
    NoBluetooth,
    PermissionDenied,
    NoModule,
    ScanTimeout,
    DeviceNotFound,
    ConnectionFailed,
    ConnectionCancelled,
    Timeout,
    ConnectionLost,
    Disconnected,
}
