using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// Holds the temperature characteristic; nothing reads it.
    /// </summary>
    public class TemperatureCharacteristicHandler : BaseCharacteristicHandler
    {
        public TemperatureCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.Temperature, characteristic)
        {
        }
    }
}
