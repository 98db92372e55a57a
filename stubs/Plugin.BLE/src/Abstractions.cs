// Stands in for Plugin.BLE's abstractions (enums, records, trace hook, exceptions, event args) as SolsaVel calls them.
using System;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState { Disconnected, Connecting, Connected }

    public enum ConnectionParameterSet { None }

    public enum AdvertisementRecordType { CompleteLocalName = 0x09, UuidsComplete128Bit = 0x07 }

    public record AdvertisementRecord(AdvertisementRecordType Type, byte[] Data);

    public readonly record struct ConnectParameters(bool AutoConnect = false, bool ForceBleTransport = false, ConnectionParameterSet ConnectionParameterSet = ConnectionParameterSet.None);

    public static class Trace
    {
        public static Action<string, object[]> TraceImplementation { get; set; }

        public static void Message(string format, params object[] args) => TraceImplementation?.Invoke(format, args);
    }
}

namespace Plugin.BLE.Abstractions.Utils
{
    public static class TaskBuilder
    {
        public static Func<Action, System.Threading.Tasks.Task> MainThreadInvoker { get; set; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public Guid DeviceId { get; }
        public string DeviceName { get; }

        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base(message)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; set; }
    }

    public class CharacteristicUpdatedEventArgs(ICharacteristic characteristic) : System.EventArgs
    {
        public ICharacteristic Characteristic { get; } = characteristic;
    }

    public class BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState) : System.EventArgs
    {
        public BluetoothState OldState { get; } = oldState;
        public BluetoothState NewState { get; } = newState;
    }
}
