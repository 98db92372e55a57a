using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BravaFen;
using MvvmCross;
using Plugin.BLE;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Services;
using Xunit;

namespace SolsaVel.Core.Tests.Bluetooth
{
    [Collection("SimulatedDevice")]
    public class DeviceDataPathTests
    {
        [Fact]
        public async Task StreamedPacketReachesTheEngineAsAccelAndGyroSamples()
        {
            var services = new InlineMainThread();
            Mvx.IoCProvider.RegisterSingleton<IMainThreadService>(services);
            Mvx.IoCProvider.RegisterSingleton<IBluetoothKeepAliveService>(services);
            Mvx.IoCProvider.RegisterSingleton<IBluetoothBatteryService>(services);
            await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(SimulatedDevice.Current);
            var connection = new TestConnectionService();
            var measure = new BluetoothDeviceMeasureService(new BluetoothCharacteristicService(connection), connection);
            var received = new TaskCompletionSource<DataCommandEventArgs>();
            measure.OnDataValueUpdate += (_, e) => received.TrySetResult(e);
            connection.Connected(SimulatedDevice.Current);

            Assert.True(await measure.Start(CancellationToken.None));
            var packet = Assert.IsType<M2Int16DataPacket>((await received.Task.WaitAsync(TimeSpan.FromSeconds(10))).Data);
            await measure.Stop();

            var samples = packet.GetSensorData(0);
            var engine = new BravodexEngine(new BravodexEngineOptions(DeviceModel.CreateBravodex2()));
            Assert.Equal(20, samples.Count);
            Assert.All(samples, s => Assert.True(engine.AddSensorSample(s.type, s.data, s.timestamp)));
            // The recording starts with the device lying flat: gravity on the accelerometer's z axis, no rotation.
            Assert.InRange(samples.First(s => s.type == SensorType.ACCEL).data[2], 9.7, 9.9);
            Assert.InRange(samples.First(s => s.type == SensorType.GYRO).data.Max(Math.Abs), 0, 0.01);
        }
    }
}
