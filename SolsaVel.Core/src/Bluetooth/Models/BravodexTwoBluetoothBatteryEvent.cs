/*
 * Battery reading for BravodexTwo, with charging and USB state passed in from packet flags and its
 * own narrower band of voltage thresholds.
 */
namespace SolsaVel.Core.Bluetooth.Models
{
    public class BravodexTwoBluetoothBatteryEvent : IBluetoothBatteryEvent
    {
        public BravodexTwoBluetoothBatteryEvent(double voltage, bool isCharging, bool isUsbConnected)
        {
            IsCharging = isCharging;
            IsUsbConnected = isUsbConnected;
            Voltage = voltage;
        }

        public bool IsCharging { get; }
        public bool IsUsbConnected { get; }
        /// <summary>
        /// Requires both the Critical level and a voltage at or below 3.475. So 3.6 reports
        /// Critical as its level, but IsCritical is false.
        /// </summary>
        public bool IsCritical => BatteryLevel == BluetoothBatteryLevel.Critical && Voltage <= 3.475;
        public BluetoothBatteryLevel BatteryLevel => GetLevel();

        public double Voltage { get; }

        public override string ToString() => $"{Voltage}V {(IsUsbConnected ? "[Connected]" : "")} {(IsCharging ? "[Charging]" : "")} [BatteryLevel::{BatteryLevel}]";

        /// <summary>
        /// A voltage of 0 or below maps to Unknown, which never counts as critical.
        /// </summary>
        private BluetoothBatteryLevel GetLevel() => Voltage switch
        {
             > 4.05 => BluetoothBatteryLevel.Full,
             > 3.925 => BluetoothBatteryLevel._75,
             > 3.825 => BluetoothBatteryLevel._50,
             > 3.75 => BluetoothBatteryLevel._25,
             <= 0 => BluetoothBatteryLevel.Unknown,
            _ => BluetoothBatteryLevel.Critical
        };
    }
}
