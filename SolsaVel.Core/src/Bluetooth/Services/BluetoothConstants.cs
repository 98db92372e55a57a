/*
 * Holds the Bravodex BLE service and characteristic GUIDs, one per SKU, along with a way to tell
 * the SKU from a GUID's second group. It also holds process-wide connection flags that
 * BluetoothConnectionService sets, plus battery state guarded by a shared lock. LockAwait wraps
 * BluetoothTask.Run so that callers get a normal awaitable that rethrows failures.
 */
using System;
using SolsaVel.Core.Bluetooth.Models;
// ReSharper disable InconsistentNaming

namespace SolsaVel.Core.Bluetooth.Services
{
    public static class BravodexSkuExtensions
    {
        /// <summary>
        /// Any GUID whose second group is neither SKU ID maps to Unknown.
        /// </summary>
        public static BluetoothConstants.BravodexSku Sku(this Guid guid) => guid.SkuString() switch {
            "3834" => BluetoothConstants.BravodexSku.BravodexOne,
            "4D32" or "4d32" => BluetoothConstants.BravodexSku.BravodexTwo,
            _ => BluetoothConstants.BravodexSku.Unknown,
        };
        /// <summary>
        /// "N" writes 32 lowercase hex digits with no hyphens, and characters 8 to 11 form the
        /// second group: for the BravodexTwo service GUID this gives "4d32", which is why the
        /// lowercase arm exists.
        /// </summary>
        private static string SkuString(this Guid guid) => guid.ToString("N").Substring(8, 4);
    }

    public static class BluetoothConstants
    {
        /// <summary>
        /// Sku() returns these values, and BravodexOne and BravodexTwo map to index 0 and index 1
        /// of the GUID arrays only after subtracting one.
        /// </summary>
        public enum BravodexSku
        {
            /// <summary>
            /// Unknown is 0, so a default-valued BravodexSku means no recognised SKU.
            /// </summary>
            Unknown  = 0,
            BravodexOne = 1,
            BravodexTwo = 2,
        }
        
        /// <summary>
        /// Runs a Bluetooth task in BluetoothTask's queue and rethrows what it failed with;
        /// onCompleted runs after it either way.
        /// </summary>
        public static async Task LockAwait(string caller, Func<Task> task, Action onCompleted = null)
        {
            // BluetoothTask.Run reports failures through the onError callback instead of throwing,
            // so the exception is captured here.
            Exception failure = null;
            await BluetoothTask.Run(System.Threading.CancellationToken.None, caller, task, e => failure = e, continueWith: _ => onCompleted?.Invoke());
            // ExceptionDispatchInfo.Throw rethrows with the original stack trace, after
            // onCompleted has already run through continueWith.
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(failure);
        }

        /// <summary>
        /// These three flags have no lock, unlike the battery properties;
        /// BluetoothConnectionService's connected and lost handlers are what set them.
        /// </summary>
        public static bool HasConnectedToABleDevice { get; set; }
        public static bool HasLostConnectionToAnyBleDevice { get; set; }
        public static bool HasLostConnectionToLastConnectedBleDevice { get; set; }

        /// <summary>
        /// Shared by BatteryActive and CurrentBattery, so a read or write of one waits for any
        /// access to the other.
        /// </summary>
        static readonly object LockObject = new object();
        private static readonly string BravodexOneID = "3834";
        private static readonly string BravodexTwoID = "4D32";
        /// <summary>
        /// In each array index 0 is BravodexOne and index 1 is BravodexTwo. The first group selects
        /// the service (…00) or characteristic (…01 to …0A), and the remaining groups are shared.
        /// </summary>
        public static readonly Guid[] BravodexServiceGuids = {
            Guid.Parse($"81F61400-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61400-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicDataGuids = {
            Guid.Parse($"81F61401-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61401-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicBatteryGuids = {
            Guid.Parse($"81F61402-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61402-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicTemperatureGuids = {
            Guid.Parse($"81F61403-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61403-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicCommandGuids = {
            Guid.Parse($"81F61404-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61404-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicSerialNumberGuids = {
            Guid.Parse($"81F61405-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61405-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicFirmwareVersionGuids = {
            Guid.Parse($"81F61406-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61406-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicFirmwareStatusGuids = {
            Guid.Parse($"81F61407-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61407-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicFirmwareDataGuids = {
            Guid.Parse($"81F61408-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61408-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
        public static readonly Guid[] CharacteristicModuleNameGuids = {
            Guid.Parse($"81F61409-{BravodexOneID}-4ECA-BA7F-845C28A2E453"),
            Guid.Parse($"81F61409-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };

        /// <summary>
        /// This array has a single entry, for BravodexTwo only, so it does not follow the
        /// one-index-per-SKU layout of the other arrays.
        /// </summary>
        public static readonly Guid[] CharacteristicLDMNameGuids = {
            Guid.Parse($"81F6140A-{BravodexTwoID}-4ECA-BA7F-845C28A2E453"),
        };
    
        
        public static bool BatteryActive
        {
            get
            {
                // The lock covers each single read or write; a read followed by a write from a
                // caller is not atomic as a whole.
                lock (LockObject)
                {
                    return _batteryActive;
                }
            }
            set
            {
                lock (LockObject)
                {
                    _batteryActive = value;
                }
            }
        }
        static bool _batteryActive;
        
        /// <summary>
        /// Holds the last battery event stored; the reference is swapped under the lock, but the
        /// object itself is shared, not copied.
        /// </summary>
        public static IBluetoothBatteryEvent CurrentBattery
        {
            get
            {
                lock (LockObject)
                {
                    return _currentBattery;
                }
            }
            set
            {
                lock (LockObject)
                {
                    _currentBattery = value;
                }
            }
        }
        static IBluetoothBatteryEvent _currentBattery;
    }

}
