namespace SolsaVel.Core.Bluetooth.Models
{
    /// <summary>
    /// Keeps the BravodexOne voltage thresholds but takes charging and USB state from the packet
    /// flags instead of voltage.
    /// </summary>
    public class BravodexOnePointFiveBluetoothBatteryEvent : BravodexOneBluetoothBatteryEvent
    {
        public BravodexOnePointFiveBluetoothBatteryEvent(double voltage, bool isCharging, bool isUsbConnected) : base(voltage)
        {
            IsCharging = isCharging;
            IsUsbConnected = isUsbConnected;
        }

        public override bool IsCharging { get; }
        public override bool IsUsbConnected { get; }
    }
}
