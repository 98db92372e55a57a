using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// The serial number is ASCII padded with spaces to 16 characters. Reads return it trimmed;
    /// the firmware unlock hashes it untrimmed.
    /// </summary>
    public class SerialNumberCharacteristicHandler : ReadableCharacteristicHandler<string>
    {
        public SerialNumberCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.SerialNumber, characteristic)
        {
        }

        public async Task<string> ReadUntrimmedAsync(CancellationToken cancellationToken = default)
        {
            await CancelAndRecreateTokenSourceAsync();
            using CancellationTokenSource combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            return await ReadTextAsync(combinedTokenSource.Token);
        }

        protected override async Task<string> InnerReadAsync(CancellationToken cancellationToken = default) =>
            (await ReadTextAsync(cancellationToken)).Trim('\0', ' ');

        protected override Task<string> InnerReadStringAsync(CancellationToken cancellationToken = default) => InnerReadAsync(cancellationToken);

        private async Task<string> ReadTextAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            (byte[] data, int result) = await _characteristic.ReadAsync(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            if (data == null || result != 0)
                throw new Exception($"Serial number read returned unexpected error code {result}");

            return Encoding.ASCII.GetString(data);
        }
    }
}
