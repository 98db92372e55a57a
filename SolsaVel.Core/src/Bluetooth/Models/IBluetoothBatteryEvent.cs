namespace SolsaVel.Core.Bluetooth.Models
{
    /// <summary>
    /// A decoded battery reading; each device generation has its own thresholds.
    /// </summary>
    public interface IBluetoothBatteryEvent
    {
        double Voltage { get; }
        bool IsCritical { get; }
    }
}
