/*
 * Abstract root for Bluetooth failures, so a single catch covers every subclass, including the
 * firmware update exceptions. Two subclasses build Message from DeviceName on each read and print
 * "null" when no name is set. The device-null exception carries no data and keeps the base
 * message.
 */
using System;
namespace SolsaVel.Core.Services.Models.Exceptions
{
    public abstract class BluetoothException : Exception { }

    public class BluetoothServiceMissingException : BluetoothException
    {
        public string DeviceName { get; set; }

        /// <summary>
        /// Because the message is computed on read, changing DeviceName after construction changes
        /// the message too.
        /// </summary>
        public override string Message { get => $"Failed to get Bravodex Service, Device[{DeviceName ?? "null"}]"; }

        public BluetoothServiceMissingException(string deviceName)
        {
            DeviceName = deviceName;
        }
    }

    public class BluetoothCharacteristicsMissingException : BluetoothException
    {
        public string DeviceName { get; set; }

        public override string Message { get => $"Failed to get Bravodex Service Characteristics, Device[{DeviceName ?? "null"}]"; }

        public BluetoothCharacteristicsMissingException(string deviceName)
        {
            DeviceName = deviceName;
        }
    }

    public class BluetoothDeviceNullException : BluetoothException
    {

    }
}
