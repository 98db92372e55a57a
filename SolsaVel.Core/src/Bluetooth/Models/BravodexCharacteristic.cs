namespace SolsaVel.Core.Bluetooth.Models
{
    /// <summary>
    /// The device characteristics a handler can be fetched for (see BluetoothConstants for their GUIDs).
    /// </summary>
    public enum BravodexCharacteristic
    {
        Data,
        Battery,
        Temperature,
        Command,
        SerialNumber,
        FirmwareVersion,
        FirmwareStatus,
        FirmwareData,
        LDM,
    }
}
