/*
 * Wraps a Plugin.BLE device so views can bind to its signal strength, id and a readable name. The
 * name is looked up on first read from three sources in turn: the device's own name, then the
 * CompleteLocalName advertisement record, then a native-name service taken from the MvvmCross
 * container. Setting Device raises change notices for Rssi, Name and Id.
 */
using System;
using System.Linq;
using System.Text;

using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;

using MvvmCross;
using MvvmCross.ViewModels;

using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.ViewModels.BravodexDevice.Models
{
    public class BravodexBleDevice : MvxNotifyPropertyChanged, IDisposable
    {
        private string _name = null;
        private IBluetoothNativeDeviceService _nativeDeviceService = null;
        private IDevice _device;

        /// <summary>
        /// Resolved from the container on first use, so building the wrapper needs no registered
        /// service.
        /// </summary>
        IBluetoothNativeDeviceService NativeDeviceService => _nativeDeviceService ?? (_nativeDeviceService = Mvx.IoCProvider.Resolve<IBluetoothNativeDeviceService>());

        public IDevice Device {
            get => _device;
            set {
                _device = value;
                // Name is raised too, but it returns a new value only while no name has been
                // cached yet.
                RaisePropertyChanged(() => Rssi);
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// Falls back to 0 when there is no device, for example after Dispose.
        /// </summary>
        public int Rssi => Device?.Rssi ?? 0;

        /// <summary>
        /// A null lookup result is not stored, so each read retries until a name is found; once
        /// found, it is kept.
        /// </summary>
        public string Name => _name ?? (_name = AttemptToEnsureLocalNameNotNull());

        public string DisplayName => Name?.ToBravodexDisplayName();

        public Guid Id => Device?.Id ?? Guid.Empty;

        public BravodexBleDevice(IDevice device)
        {
            Device = device;
        }

        private string AttemptToEnsureLocalNameNotNull()
        {
            try {
                if (!string.IsNullOrEmpty(Device?.Name)) return Device.Name;

                // Only the first CompleteLocalName record is read; its bytes are decoded with
                // Encoding.Default.
                var manufactureData = Device?.AdvertisementRecords?.FirstOrDefault(x => x.Type == AdvertisementRecordType.CompleteLocalName);
                if (manufactureData?.Data != null) {
                    var bleName =  Encoding.Default.GetString(manufactureData.Data);
                    // Advertised and platform names count only when they start with "bravodex",
                    // case ignored; Device.Name is taken as is.
                    if (bleName?.StartsWith("bravodex", StringComparison.CurrentCultureIgnoreCase) == true) return bleName;
                }

                var iosNativeNameString = NativeDeviceService?.NativeName(Device);
                if (iosNativeNameString?.StartsWith("bravodex", StringComparison.CurrentCultureIgnoreCase) == true) return iosNativeNameString;

                // Throwing sends the no-name case into the catch, which logs it and returns null.
                throw new ArgumentException("No Device Name Found");
            }
            catch (Exception ex) {
                Logger.Singleton.Error("BravodexDevice", "Error decoding IDevice Name " + ex.Message);
                return null;
            }
        }

        public void Dispose() {
            // Only the reference is dropped; Rssi and Id then read 0 and Guid.Empty, and no change
            // notice is raised.
            _device = null;
        }
    }
}
