namespace SolsaVel.Core.Bluetooth.Models
{
    public enum BluetoothBatteryLevel
    {
        Unknown,
        Critical,
        _25,
        _50,
        _75,
        Full,
    }
}
