using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// Writes firmware and calibration frames (built by FirmwareUtilities) as they are.
    /// </summary>
    public class FirmwareDataCharacteristicHandler : WriteableCharacteristicHandler<byte[]>
    {
        public FirmwareDataCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.FirmwareData, characteristic)
        {
        }

        protected override Task<int> InnerWriteAsync(byte[] data, CancellationToken cancellationToken = default) =>
            _characteristic?.WriteAsync(data, cancellationToken) ?? Task.FromResult(CANCEL_CODE);
    }
}
