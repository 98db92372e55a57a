using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// Decodes each data notification into the packet type that Mode selects.
    /// </summary>
    public class DataCharacteristicHandler : NotifiableCharacteristicHandler<DataCommandEventArgs>
    {
        public DataReadMode Mode { get; set; }

        public DataCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.Data, characteristic)
        {
        }

        protected override DataCommandEventArgs ProcessValue(CharacteristicUpdatedEventArgs e)
        {
            byte[] value = e.Characteristic?.Value;
            BaseDataPacket packet = Mode switch
            {
                DataReadMode.Config => new ConfigDataPacket(value),
                DataReadMode.M1Float => new FloatDataPacket(value),
                DataReadMode.M1Int32 => new Int16DataPacket(value),
                _ => new M2Int16DataPacket(value),
            };
            return new DataCommandEventArgs(packet);
        }
    }
}
