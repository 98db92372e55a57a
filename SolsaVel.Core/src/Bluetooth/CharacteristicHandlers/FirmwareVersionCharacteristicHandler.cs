using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// The firmware version is ASCII, e.g. "2.21". Letters after the number flag the module's
    /// features: P Pro, H high data rate, L laser distance module. A read returns the number and
    /// sets the flags.
    /// </summary>
    public class FirmwareVersionCharacteristicHandler : ReadableCharacteristicHandler<string>
    {
        public bool IsPro { get; private set; }
        public bool IsHighRate { get; private set; }
        public bool IsLDM { get; private set; }

        public FirmwareVersionCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.FirmwareVersion, characteristic)
        {
        }

        protected override async Task<string> InnerReadAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            (byte[] data, int result) = await _characteristic.ReadAsync(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            if (data == null || result != 0)
                throw new Exception($"Firmware version read returned unexpected error code {result}");

            string text = Encoding.ASCII.GetString(data).Trim('\0', ' ');
            string version = Regex.Match(text, @"^\d+(\.\d+)*").Value;
            // Text that is not a version number (such as "N/A" from a module without firmware) is
            // passed on as it is.
            if (version.Length == 0)
                return text;

            string features = text.Substring(version.Length).ToUpperInvariant();
            IsPro = features.Contains('P');
            IsHighRate = features.Contains('H');
            IsLDM = features.Contains('L');
            return version;
        }

        protected override Task<string> InnerReadStringAsync(CancellationToken cancellationToken = default) => InnerReadAsync(cancellationToken);
    }
}
