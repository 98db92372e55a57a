using System;
using System.Linq;
using SolsaVel.Core.Logging;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services
{
    /// <summary>
    /// Resolves a display name in this order: the device name, the advertised complete local name,
    /// then the platform name. It returns null when none fits.
    /// </summary>
    public abstract class BluetoothDeviceNameService : IBluetoothNativeDeviceService
    {
        public abstract string NativeName(IDevice device);

        public string GetDeviceName(IDevice device)
        {
            try
            {
                //Try to find the name from the advertising record
                if (!string.IsNullOrEmpty(device?.Name))
                {
                    // Any non-empty device name is returned without the "bravodex" prefix check.
                    return device.Name;
                }
                //check for name records
                if (device?.AdvertisementRecords?.FirstOrDefault(x => x.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.CompleteLocalName) is { } nameRecord &&
                    nameRecord.Data is not null)
                {
                    // On .NET 8, Encoding.Default is UTF-8.
                    var advertiseText = System.Text.Encoding.Default.GetString(nameRecord.Data);
                    if (advertiseText?.StartsWith("bravodex", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        //Found Preferred Name
                        return advertiseText;
                    }
                }

                //Some devices(ios) change the adv name, check the service instead of setting the device name in the scan phase
                var nativeName = NativeName(device);
                if (nativeName?.StartsWith("bravodex", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    //Found Preferred Name
                    return nativeName;
                }
                // This throw is caught below, so a device without a usable name logs an error and
                // returns null.
                throw new ArgumentException("No Device Name Found");
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(BluetoothDeviceNameService), $"Error decoding IDevice Name {e.Message}");
            }
            return null;
        }
    }
}
