/*
 * Messenger notice that the Bluetooth battery has become active or inactive, as given by IsActive.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class BluetoothBatteryActiveMessage : MvxMessage
    {
        public BluetoothBatteryActiveMessage(object sender, bool isActive)
            : base(sender)
        {
            IsActive = isActive;
        }

        public bool IsActive { get; }
    }
}
