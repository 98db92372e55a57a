/*
 * Battery reading for BravodexOne that maps a voltage to a level by fixed thresholds. Charging is
 * inferred from a voltage of 4.5 or more. Both charging flags are virtual, so a subclass can
 * supply them from packet data.
 */
namespace SolsaVel.Core.Bluetooth.Models
{
    public class BravodexOneBluetoothBatteryEvent : IBluetoothBatteryEvent
    {
        public BravodexOneBluetoothBatteryEvent(double voltage) => Voltage = voltage;
        public virtual bool IsCharging => Voltage >= 4.5;
        public virtual bool IsUsbConnected => IsCharging;
        public bool IsCritical => BatteryLevel == BluetoothBatteryLevel.Critical;
        public BluetoothBatteryLevel BatteryLevel => GetLevel();
        public double Voltage { get; }

        public override string ToString() => $"{Voltage}V {(IsUsbConnected ? "[Connected]" : "")} {(IsCharging ? "[Charging]" : "")} [BatteryLevel::{BatteryLevel}]";

        /// <summary>
        /// Arms are tried in order: 3.9 falls to _50, 3.5 falls to Critical, and 0 or below falls
        /// to Unknown.
        /// </summary>
        private BluetoothBatteryLevel GetLevel() => Voltage switch
        {
            > 4.10 => BluetoothBatteryLevel.Full,
            > 3.95 => BluetoothBatteryLevel._75,
            > 3.80 => BluetoothBatteryLevel._50,
            > 3.65 => BluetoothBatteryLevel._25,
            <= 0 => BluetoothBatteryLevel.Unknown,
            _ => BluetoothBatteryLevel.Critical
        };
    }
}
