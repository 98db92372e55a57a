using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Utilities;
using Xunit;
using static SolsaVel.Core.Tests.Bluetooth.SimulatedDeviceHelpers;

namespace SolsaVel.Core.Tests.Bluetooth
{
    [Collection("SimulatedDevice")]
    public class CharacteristicHandlerTests
    {
        [Fact]
        public async Task BravodexOneBatteryIsVoltageOnly()
        {
            var battery = new BatteryCharacteristicHandler(new FixedCharacteristic(BluetoothConstants.CharacteristicBatteryGuids[0], 0x68, 0x10));

            var reading = Assert.IsType<BravodexOneBluetoothBatteryEvent>(await battery.ReadAsync());
            Assert.Equal(4.2, reading.Voltage, 3);
            Assert.False(reading.IsCharging);
        }

        [Fact]
        public async Task BravodexTwoBatteryTakesUsbAndChargingFromTheHighByte()
        {
            var battery = new BatteryCharacteristicHandler(new FixedCharacteristic(BluetoothConstants.CharacteristicBatteryGuids[1], 0x68, 0xD0));

            var reading = Assert.IsType<BravodexTwoBluetoothBatteryEvent>(await battery.ReadAsync());
            Assert.Equal(4.2, reading.Voltage, 3);
            Assert.True(reading.IsUsbConnected);
            Assert.True(reading.IsCharging);
        }

        [Fact]
        public async Task UnlockedRebootToBootloaderIsConfirmedWithStatusCode0110()
        {
            var serial = new SerialNumberCharacteristicHandler(await Characteristic(BluetoothConstants.CharacteristicSerialNumberGuids));
            var firmwareData = new FirmwareDataCharacteristicHandler(await Characteristic(BluetoothConstants.CharacteristicFirmwareDataGuids));
            var status = new FirmwareStatusCharacteristicHandler(await Characteristic(BluetoothConstants.CharacteristicFirmwareStatusGuids));
            var code = new TaskCompletionSource<string>();
            status.OnValueUpdated += (_, e) => code.TrySetResult(e.StatusCode);
            await status.StartUpdatesAsync();

            // The unlock hashes the serial number as the device holds it, padding included.
            await firmwareData.WriteAsync(FirmwareUtilities.GetUnlockFirmwareUpdateProcessCommand(await serial.ReadUntrimmedAsync()));
            await firmwareData.WriteAsync(FirmwareUtilities.GetRebootToBootloaderCommand());

            Assert.Equal("0110", await code.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            await firmwareData.WriteAsync(FirmwareUtilities.GetRecoverCommand());
            await status.StopUpdatesAsync();
        }

        [Fact]
        public async Task TurnOnLevelWrittenComesBackInTheConfigReply()
        {
            var command = new CommandCharacteristicHandler(await Characteristic(BluetoothConstants.CharacteristicCommandGuids));
            var data = new DataCharacteristicHandler(await Characteristic(BluetoothConstants.CharacteristicDataGuids)) { Mode = DataReadMode.Config };
            var reply = new TaskCompletionSource<DataCommandEventArgs>();
            data.OnValueUpdated += (_, e) => reply.TrySetResult(e);
            await data.StartUpdatesAsync();

            Assert.Equal(BaseCharacteristicHandler.SUCCESS_CODE, await command.SendDoubleTapLevel(DoubleTapLevel.High, CancellationToken.None));
            Assert.Equal(new byte[] { 0xC5, 0x04 }, SimulatedDevice.Current.Writes.Last().Data);
            await command.RequestDoubleTapLevel(CancellationToken.None);

            var config = Assert.IsType<ConfigDataPacket>((await reply.Task.WaitAsync(TimeSpan.FromSeconds(5))).Data);
            await data.StopUpdatesAsync();
            Assert.True(config.Valid);
            Assert.Equal(DoubleTapLevel.High, config.DoubleTapSensitivity);
        }
    }
}
