/*
 * Messenger notice that carries one Bluetooth battery event to subscribers, passing the event
 * object through exactly as given.
 */
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.Bluetooth.Models;

namespace SolsaVel.Core.Messages
{
    public class BluetoothBatteryEventMessage : MvxMessage
    {
        public BluetoothBatteryEventMessage(object sender, IBluetoothBatteryEvent battery)
            : base(sender)
        {
            Battery = battery;
        }

        public IBluetoothBatteryEvent Battery { get; }
    }
}
