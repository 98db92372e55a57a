/*
 * Pairs a Bluetooth signal strength reading with a battery event.
 */
using SolsaVel.Core.Bluetooth.Models;

namespace SolsaVel.Core.Tracking.Models
{
    public class DeviceStatusDetails
    {
       public int Rssi { get; set; }
        public IBluetoothBatteryEvent BatteryState { get; set; }
    }
}
