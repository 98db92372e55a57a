// Stands in for the measuring device behind Plugin.BLE: one Bravodex 2 with its GATT service, answering reads,
// recording writes, running the firmware/calibration update protocol and streaming sensor data from a recording file.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public class SimulatedDevice : IDevice, IService
    {
        public static SimulatedDevice Current { get; } = new SimulatedDevice();

        /// <summary>Every write the app made: characteristic name and bytes, in order.</summary>
        public List<(string Characteristic, byte[] Data)> Writes { get; } = new();

        public Guid Id { get; } = Guid.Parse("00000000-0000-0000-0000-c4e1a70b2d93");
        public string Name => "Bravodex2-2D93";
        public string SerialNumber => "M2A1002D93";
        public string FirmwareVersion { get; set; } = Setting("SOLSAVEL_DEVICE_FIRMWARE") ?? "2.21";
        public bool UsbConnected { get; set; } = Setting("SOLSAVEL_DEVICE_USB") == "1";
        /// <summary>The stored turn-on command the config reply carries: C5 and a double-tap level, or FF FF for rotate.</summary>
        public byte[] TurnOnMethod { get => _turnOnMethod; set => _turnOnMethod = value; }
        /// <summary>False: the config request (CF) goes unanswered, as from a device that does not reply.</summary>
        public bool AnswersConfig { get; set; } = true;
        public int Rssi { get; internal set; } = -62;
        public DeviceState State { get; internal set; }
        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
        internal Guid ServiceId { get; } = Uuid(0x00);
        internal bool Advertising => State == DeviceState.Disconnected && !_rebooting;
        internal event Action<string> ConnectionLost;

        private readonly Characteristic _data, _status;
        private readonly IReadOnlyList<ICharacteristic> _characteristics;
        private readonly Stopwatch _uptime = Stopwatch.StartNew();
        private byte[] _turnOnMethod = { 0xC5, 0x06 };
        private bool _rebooting, _unlocked, _bootloader;
        private MemoryStream _image;
        private string _pendingVersion;
        private CancellationTokenSource _stream;

        private SimulatedDevice()
        {
            AdvertisementRecords = new[]
            {
                new AdvertisementRecord(AdvertisementRecordType.CompleteLocalName, Encoding.ASCII.GetBytes(Name)),
                new AdvertisementRecord(AdvertisementRecordType.UuidsComplete128Bit, ServiceId.ToByteArray()),
            };
            _data = new Characteristic(this, "Data", 0x01);
            _status = new Characteristic(this, "FirmwareStatus", 0x07);
            _characteristics = new ICharacteristic[]
            {
                _data,
                new Characteristic(this, "Battery", 0x02) { Read = Battery },
                new Characteristic(this, "Command", 0x04) { Write = OnCommand },
                new Characteristic(this, "SerialNumber", 0x05) { Read = () => Encoding.ASCII.GetBytes(SerialNumber.PadRight(16)) },
                new Characteristic(this, "FirmwareVersion", 0x06) { Read = () => Encoding.ASCII.GetBytes(FirmwareVersion) },
                _status,
                new Characteristic(this, "FirmwareData", 0x08) { Write = OnFirmwareData },
            };
        }

        private static Guid Uuid(int n) => Guid.Parse($"81F614{n:X2}-4D32-4ECA-BA7F-845C28A2E453");

        private static string Setting(string name) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : null;

        Guid IService.Id => ServiceId;

        public async Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            await Task.Delay(50, cancellationToken);
            EnsureConnected("fetching services");
            return new IService[] { this };
        }

        Task<IReadOnlyList<ICharacteristic>> IService.GetCharacteristicsAsync() => Task.FromResult(_characteristics);

        public Task<bool> UpdateRssiAsync()
        {
            if (State != DeviceState.Connected) return Task.FromResult(false);
            Rssi = -58 + Random.Shared.Next(-3, 4);
            return Task.FromResult(true);
        }

        public Task<int> RequestMtuAsync(int requestValue) => Task.FromResult(State == DeviceState.Connected ? Math.Min(requestValue, 247) : 23);

        internal void EnsureConnected(string action)
        {
            if (State != DeviceState.Connected)
                throw new DeviceConnectionException(Id, Name, $"{Name} disconnected while {action}.");
        }

        /// <summary>Ends the link from the device side; a message reports it to the app as a lost connection.</summary>
        public void Drop(string message)
        {
            if (State != DeviceState.Connected) return;
            StopStream();
            State = DeviceState.Disconnected;
            foreach (Characteristic characteristic in _characteristics) characteristic.Notifying = false;
            if (message != null) ConnectionLost?.Invoke(message);
        }

        /// <summary>Millivolts in the low 13 bits, little-endian; bit 7 of the high byte is USB power, bit 6 charging.</summary>
        private byte[] Battery()
        {
            int millivolts = UsbConnected ? 4600 : 3950;
            return new[] { (byte)millivolts, (byte)((millivolts >> 8) | (UsbConnected ? 0xC0 : 0)) };
        }

        private void OnCommand(byte[] data)
        {
            switch (data.FirstOrDefault())
            {
                case 0xC1:
                    StartStream();
                    break;
                case 0xC2:
                    StopStream();
                    break;
                case 0xC5 or 0xFF when data.Length == 2:
                    _turnOnMethod = data;
                    break;
                case 0xCB:
                    _ = Reboot();
                    break;
                case 0xCF:
                    // Config reply: CF×6, two zero bytes, the stored turn-on command, zero padding, CF×4.
                    var config = new byte[20];
                    Array.Fill(config, (byte)0xCF, 0, 6);
                    Array.Fill(config, (byte)0xCF, 16, 4);
                    _turnOnMethod.CopyTo(config, 8);
                    if (AnswersConfig) Later(30, () => _data.Notify(config));
                    break;
            }
        }

        /// <summary>Frames are 5A 5A 5A then C0 (command), D0 (firmware subpage) or D1 (calibration packet).</summary>
        private void OnFirmwareData(byte[] data)
        {
            if (data.Length < 8 || data[0] != 0x5A || data[1] != 0x5A || data[2] != 0x5A) return;
            var code = Encoding.Latin1.GetString(data, 4, 4);
            switch (data[3])
            {
                case 0xC0 when code == "UNLC":
                    _unlocked = data.Skip(8).SequenceEqual(UnlockHash());
                    break;
                case 0xC0 when code == "\xAA\xB1\0\0" && _unlocked:
                    _bootloader = true;
                    Status(200, 0x01, 0x10);
                    break;
                case 0xC0 when code == "\xAA\xB2\xE0\xF0" && _bootloader:
                    _image = new MemoryStream();
                    Status(300, 0x10, 0x10);
                    break;
                case 0xD0 when _image != null:
                    _image.Write(data, 4, data.Length - 4);
                    if (_image.Length % 560 == 0) Status(10, 0x20, 0x10);
                    break;
                case 0xC0 when code == "\xAA\xB3\xA0\xA0" && _bootloader:
                    // The new image names its version in ASCII, e.g. "2.25"; it runs after the next Bluetooth restart.
                    var match = Regex.Match(Encoding.Latin1.GetString(_image?.ToArray() ?? Array.Empty<byte>()), @"\d+\.\d+");
                    _pendingVersion = match.Success ? match.Value : null;
                    _bootloader = false;
                    _image = null;
                    Status(200, 0x00, 0x01);
                    break;
                case 0xC0 when code == "\xAARCV":
                    _bootloader = false;
                    break;
                case 0xC0 when code == "CALP" && _unlocked:
                    Status(100, 0x01, 0x30);
                    break;
                case 0xD1 when _unlocked:
                    Status(20, 0xD2, 0x30);
                    break;
                case 0xC0 when code == "CALF" && _unlocked:
                    _unlocked = false;
                    Status(300, 0xF1, 0x30);
                    break;
            }
        }

        private byte[] UnlockHash()
        {
            var hex = string.Concat(SerialNumber.PadRight(16).Select(c => ((byte)c).ToString("X2")));
            return SHA256.HashData(Encoding.UTF8.GetBytes("NRF52" + hex));
        }

        private void Status(int delayMs, byte high, byte low) => Later(delayMs, () => _status.Notify(new[] { high, low }));

        private static void Later(int delayMs, Action action) => Task.Delay(delayMs).ContinueWith(_ => action());

        /// <summary>Bluetooth firmware restart: the link drops, the device is silent for two seconds, then advertises again.</summary>
        private async Task Reboot()
        {
            await Task.Delay(100);
            _rebooting = true;
            Drop("Connection lost: device restarting");
            await Task.Delay(2000);
            if (_pendingVersion != null) FirmwareVersion = _pendingVersion;
            _pendingVersion = null;
            _unlocked = _bootloader = false;
            _rebooting = false;
        }

        private void StartStream()
        {
            StopStream();
            var recording = LoadRecording();
            if (recording == null) return;
            _stream = new CancellationTokenSource();
            var token = _stream.Token;
            _ = Task.Run(() => Stream(recording, token));
        }

        private void StopStream()
        {
            _stream?.Cancel();
            _stream = null;
        }

        /// <summary>
        /// Lines of six integers (ax ay az gx gy gz raw counts at 100 Hz, ±4 g and ±500 °/s); '#' starts a comment.
        /// The path comes from SOLSAVEL_DEVICE_RECORDING, else the sample copied beside this assembly.
        /// </summary>
        private static short[][] LoadRecording()
        {
            var path = Setting("SOLSAVEL_DEVICE_RECORDING") ?? Path.Combine(AppContext.BaseDirectory, "recordings", "sample-square.txt");
            if (!File.Exists(path))
            {
                Trace.Message("Device: recording {0} not found, no data streamed.", path);
                return null;
            }
            var samples = File.ReadLines(path)
                .Select(line => line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 6)
                .Select(fields => fields.Select(short.Parse).ToArray())
                .ToArray();
            return samples.Length > 0 ? samples : null;
        }

        /// <summary>
        /// One 124-byte notification every 100 ms: 24-bit little-endian millisecond timestamp, flag byte 0x40
        /// (100 Hz, ±4 g / ±500 °/s, no down-scaling), then ten samples of accelerometer x y z and gyro x y z as
        /// little-endian int16. After the last line the device keeps replaying the final second (it lies still).
        /// </summary>
        private async Task Stream(short[][] recording, CancellationToken token)
        {
            var start = _uptime.ElapsedMilliseconds;
            var clock = Stopwatch.StartNew();
            int last = Math.Max(0, recording.Length - 100);
            try
            {
                for (int packet = 0; !token.IsCancellationRequested; packet++)
                {
                    var bytes = new byte[124];
                    var timestamp = start + packet * 100;
                    bytes[0] = (byte)timestamp;
                    bytes[1] = (byte)(timestamp >> 8);
                    bytes[2] = (byte)(timestamp >> 16);
                    bytes[3] = 0x40;
                    for (int i = 0; i < 10; i++)
                    {
                        int index = packet * 10 + i;
                        if (index >= recording.Length) index = last + (index - recording.Length) % (recording.Length - last);
                        for (int axis = 0; axis < 6; axis++)
                            BitConverter.TryWriteBytes(bytes.AsSpan(4 + i * 12 + axis * 2), recording[index][axis]);
                    }
                    _data.Notify(bytes);
                    var wait = (packet + 1) * 100 - clock.ElapsedMilliseconds;
                    if (wait > 0) await Task.Delay((int)wait, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private class Characteristic(SimulatedDevice device, string name, int number) : ICharacteristic
        {
            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
            public Guid Id { get; } = Uuid(number);
            public byte[] Value { get; private set; } = Array.Empty<byte>();
            public Func<byte[]> Read { get; init; }
            public Action<byte[]> Write { get; init; }
            public bool Notifying { get; set; }

            public async Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default)
            {
                await Task.Delay(10, cancellationToken);
                device.EnsureConnected($"accessing {name}");
                Value = Read?.Invoke() ?? Value;
                return (Value, 0);
            }

            public async Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
            {
                await Task.Delay(5, cancellationToken);
                device.EnsureConnected($"accessing {name}");
                lock (device.Writes) device.Writes.Add((name, data.ToArray()));
                Write?.Invoke(data);
                return 0;
            }

            public async Task StartUpdatesAsync(CancellationToken cancellationToken = default)
            {
                await Task.Delay(10, cancellationToken);
                device.EnsureConnected($"accessing {name}");
                Notifying = true;
            }

            public async Task StopUpdatesAsync(CancellationToken cancellationToken = default)
            {
                await Task.Delay(10, cancellationToken);
                Notifying = false;
            }

            public void Notify(byte[] value)
            {
                if (!Notifying || device.State != DeviceState.Connected) return;
                Value = value;
                Trace.Message("OnCharacteristicChanged: {0} {1} bytes", name, value.Length);
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
