using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// Writes commands to the device. Codes: C1 start and C2 stop streaming, C3 keep-alive,
    /// C4 [colour] [flashing] LED, C5 [level] turn-on by double tap (FF FF: by rotation),
    /// C6 [00 low, 01 high] data transfer rate, C7 [command] laser module, CF request the config
    /// (answered on the data characteristic).
    /// </summary>
    public class CommandCharacteristicHandler : WriteableCharacteristicHandler<byte[]>
    {
        private const byte LDMShutDownCode = 0x00, LDMLaserOnCode = 0x01, LDMLaserOffCode = 0x02, LDMOneShotCode = 0x03, LDMContinuousCode = 0x04;

        public CommandCharacteristicHandler(ICharacteristic characteristic) : base(BravodexCharacteristic.Command, characteristic)
        {
        }

        protected override Task<int> InnerWriteAsync(byte[] data, CancellationToken cancellationToken = default) =>
            _characteristic?.WriteAsync(data, cancellationToken) ?? Task.FromResult(CANCEL_CODE);

        public Task<int> SendStart(CancellationToken token) => WriteAsync(new byte[] { 0xC1 }, token);

        public Task<int> SendStop(CancellationToken token) => WriteAsync(new byte[] { 0xC2 }, token);

        public Task<int> SendKeepAlive(CancellationToken token) => WriteAsync(new byte[] { 0xC3 }, token);

        public Task<int> SendLED(CharacteristicLED colour, bool flashing, CancellationToken token) =>
            WriteAsync(new byte[] { 0xC4, (byte)colour, (byte)(flashing ? 1 : 0) }, token);

        /// <summary>
        /// The level byte is what ConfigDataPacket grades back: 1–5 High, 6 Medium, 7 and above Low.
        /// </summary>
        public Task<int> SendDoubleTapLevel(DoubleTapLevel level, CancellationToken token) => WriteAsync(level switch
        {
            DoubleTapLevel.Rotate => new byte[] { 0xFF, 0xFF },
            DoubleTapLevel.High => new byte[] { 0xC5, 0x04 },
            DoubleTapLevel.Low => new byte[] { 0xC5, 0x08 },
            _ => new byte[] { 0xC5, 0x06 },
        }, token);

        public Task<int> SendTransferRate(DataTransferRate rate, CancellationToken token) =>
            WriteAsync(new byte[] { 0xC6, (byte)(rate == DataTransferRate.High ? 1 : 0) }, token);

        public Task<int> RequestDoubleTapLevel(CancellationToken token) => WriteAsync(new byte[] { 0xCF }, token);

        public Task<int> LDMSetLaserOn(CancellationToken token) => SendLDM(LDMLaserOnCode, token);

        public Task<int> LDMSetLaserOff(CancellationToken token) => SendLDM(LDMLaserOffCode, token);

        public Task<int> LDMShutDown(CancellationToken token) => SendLDM(LDMShutDownCode, token);

        public Task<int> LDMOneShotMode(CancellationToken token) => SendLDM(LDMOneShotCode, token);

        public Task<int> LDMContinuousMode(CancellationToken token) => SendLDM(LDMContinuousCode, token);

        private Task<int> SendLDM(byte command, CancellationToken token) => WriteAsync(new byte[] { 0xC7, command }, token);
    }
}
