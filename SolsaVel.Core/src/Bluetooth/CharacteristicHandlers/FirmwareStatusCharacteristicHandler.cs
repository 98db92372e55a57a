using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// Raises each firmware status notification as its hexadecimal status code, e.g. "0110".
    /// </summary>
    public class FirmwareStatusCharacteristicHandler : NotifiableCharacteristicHandler<FirmwareStatusEventArgs>
    {
        public FirmwareStatusCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.FirmwareStatus, characteristic)
        {
        }

        protected override FirmwareStatusEventArgs ProcessValue(CharacteristicUpdatedEventArgs e) => new FirmwareStatusEventArgs(e.Characteristic?.Value);
    }
}
