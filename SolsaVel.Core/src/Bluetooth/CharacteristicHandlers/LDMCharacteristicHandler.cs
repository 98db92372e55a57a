using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// Raises each laser module notification as a decoded reading.
    /// </summary>
    public class LDMCharacteristicHandler : NotifiableCharacteristicHandler<LDMDataEventArgs>
    {
        public LDMCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.LDM, characteristic)
        {
        }

        protected override LDMDataEventArgs ProcessValue(CharacteristicUpdatedEventArgs e) => new LDMDataEventArgs(e.Characteristic?.Value);
    }
}
