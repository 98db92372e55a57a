/*
 * Keeps handlers for the characteristics of one Bluetooth device in a dictionary keyed by
 * BravodexCharacteristic, and hands them out on request. GetBravodexCharacteristic lets one caller
 * in at a time. It rebuilds the dictionary when the device changes or the dictionary is empty: it
 * finds the Bravodex service, then matches each characteristic Id against GUID sets in
 * BluetoothConstants. Disconnect, connection-lost and connection-error events from the connection
 * service dispose and clear the cached handlers, so the next request fetches again. Failures are
 * logged and not rethrown, and callers get null when no handler is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models.Exceptions;

namespace SolsaVel.Core.Bluetooth.Services
{
    public class BluetoothCharacteristicService : IBluetoothCharacteristicService
    {
        #region Fields

        readonly IBluetoothConnectionService _bluetoothConnectionService;
        /// <summary>
        /// Holds at most one handler per kind. If two characteristics in one fetch match the same
        /// kind, Add throws, the general catch in GetBravodexCharacteristic logs it, and the
        /// handlers added before that stay.
        /// </summary>
        readonly Dictionary<BravodexCharacteristic, BaseCharacteristicHandler> _currentCharacteristics = new();

        /// <summary>
        /// Device whose characteristics are cached; Clear sets it to null.
        /// </summary>
        IDevice _currentDevice;

        #endregion

        #region Constructors

        public BluetoothCharacteristicService(IBluetoothConnectionService bluetoothConnectionService)
        {
            _bluetoothConnectionService = bluetoothConnectionService;
            Initialise();
        }

        #endregion

        void Initialise()
        {
            _bluetoothConnectionService.DeviceDisconnected += OnDeviceDisconnected;
            _bluetoothConnectionService.DeviceConnectionLost += OnDeviceConnectionLost;
            _bluetoothConnectionService.DeviceConnectionError += OnDeviceConnectionError;
        }

        /// <summary>
        /// Static, so it is shared by every instance and only one fetch runs at a time. The wait at
        /// the call site is not given the token; cancellation is checked once the lock is held.
        /// </summary>
        static readonly SemaphoreSlim FetchLock = new(1, 1);

        public async Task<BaseCharacteristicHandler> GetBravodexCharacteristic(IDevice device,
            BravodexCharacteristic type, CancellationToken cancellationToken = default)
        {
            // Returns null without taking the lock when already cancelled.
            if (cancellationToken.IsCancellationRequested)
                return null;

            await FetchLock.WaitAsync();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (device == null)
                    throw new BluetoothDeviceNullException();

                // Example: handlers cached for device A and a request for device B, so the cache
                // is cleared and rebuilt. Same device with a non-empty cache reuses the handlers,
                // even when the requested kind was never found.
                if (_currentDevice?.Id != device?.Id || _currentCharacteristics.Count == 0)
                {
                    Logger.Singleton.Warn(nameof(BluetoothCharacteristicService),
                        "Fetching new characteristics...");

                    // Disposes the old handlers before the rebuild.
                    Clear();

                    await GetAllCharacteristics(device, cancellationToken);

                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Throws KeyNotFoundException when the device has no characteristic of this kind.
                // The general catch logs it and the method then returns null.
                return _currentCharacteristics[type];
            }
            catch (DeviceConnectionException ex)
            {
                Logger.Singleton.Error(nameof(BluetoothCharacteristicService), $"GetBravodexCharacteristic::DeviceConnectionException: {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
            catch (OperationCanceledException ex)
            {
                Logger.Singleton.Warn(nameof(BluetoothCharacteristicService), $"GetBravodexCharacteristic::OperationCanceledException: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Matches on message text to log a disconnect during service discovery as an error
                // rather than as a silent exception.
                if (ex.Message.Contains("disconnected while fetching services."))
                    Logger.Singleton.Error(nameof(BluetoothCharacteristicService), $"GetBravodexCharacteristic::DeviceConnectionException: {ex.Message}");
                else
                    Logger.Singleton.LogSilentException(ex);
            }
            finally
            {
                // Released in finally so a failed or cancelled fetch never leaves the lock held.
                FetchLock.Release();
            }

            // Reached after any caught exception. If cancellation came only after the fetch filled
            // the cache, the requested handler is still returned.
            return _currentCharacteristics.TryGetValue(type, out var handler) ? handler : null;
        }

        async Task GetAllCharacteristics(IDevice device, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            
            // Set before the service lookup. If the lookup fails, the cache stays empty and the
            // Count check forces another fetch next time.
            _currentDevice = device;
            // Null here means not found, failed or cancelled. A cancelled token throws at the next
            // check before the missing-service exception.
            var bravodexService = await GetBravodexService(_currentDevice, token);

            token.ThrowIfCancellationRequested();

            if (bravodexService == null)
                throw new BluetoothServiceMissingException(device?.Name);

            // Not given the token, so cancellation is only noticed after this returns.
            var characteristics = await bravodexService.GetCharacteristicsAsync();
            
            token.ThrowIfCancellationRequested();

            if (characteristics == null)
                throw new BluetoothCharacteristicsMissingException(device?.Name);

            foreach (ICharacteristic characteristic in characteristics)
            {
                // Skips a characteristic whose Id is already held by a cached handler.
                if (_currentCharacteristics.Any(x => x.Value.Id == characteristic.Id))
                    continue;

                Guid id = characteristic.Id;
                // The GUID sets are checked in this fixed order and the first match decides the
                // kind.
                if (BluetoothConstants.CharacteristicBatteryGuids.Contains(id))
                {
                    // Devices whose name starts with "BravodexONE", in any case, get the flag; a
                    // null name leaves it false.
                    BatteryCharacteristicHandler handler = new(characteristic)
                    {
                        IsBravodexOnePointFive = device.Name?.StartsWith("BravodexONE", StringComparison.OrdinalIgnoreCase)
                                                ?? false
                    };
                    _currentCharacteristics.Add(BravodexCharacteristic.Battery, handler);
                    continue;
                }

                if (BluetoothConstants.CharacteristicCommandGuids.Contains(id))
                {
                    _currentCharacteristics.Add(BravodexCharacteristic.Command,
                        new CommandCharacteristicHandler(characteristic));
                    continue;
                }

                if (BluetoothConstants.CharacteristicDataGuids.Contains(id))
                {
                    _currentCharacteristics.Add(BravodexCharacteristic.Data,
                        new DataCharacteristicHandler(characteristic));
                    continue;
                }

                if (BluetoothConstants.CharacteristicFirmwareVersionGuids.Contains(id))
                {
                    _currentCharacteristics.Add(BravodexCharacteristic.FirmwareVersion,
                        new FirmwareVersionCharacteristicHandler(characteristic));
                    continue;
                }

                if (BluetoothConstants.CharacteristicSerialNumberGuids.Contains(id))
                {
                    _currentCharacteristics.Add(BravodexCharacteristic.SerialNumber,
                        new SerialNumberCharacteristicHandler(characteristic));
                    continue;
                }

                if (BluetoothConstants.CharacteristicTemperatureGuids.Contains(id))
                {
                    _currentCharacteristics.Add(BravodexCharacteristic.Temperature,
                        new TemperatureCharacteristicHandler(characteristic));
                    continue;
                }

                if (BluetoothConstants.CharacteristicFirmwareStatusGuids.Contains(id))
                {
                    _currentCharacteristics.Add(BravodexCharacteristic.FirmwareStatus,
                        new FirmwareStatusCharacteristicHandler(characteristic));
                    continue;
                }

                if (BluetoothConstants.CharacteristicFirmwareDataGuids.Contains(id))
                {
                    _currentCharacteristics.Add(BravodexCharacteristic.FirmwareData,
                        new FirmwareDataCharacteristicHandler(characteristic));
                    continue;
                }

                // Characteristics matching none of the sets are ignored.
                if (BluetoothConstants.CharacteristicLDMNameGuids.Contains(id))
                    _currentCharacteristics.Add(BravodexCharacteristic.LDM,
                        new LDMCharacteristicHandler(characteristic));
            }
        }

        /// <summary>
        /// All three connection events just clear the cache.
        /// </summary>
        void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e) => Clear();

        void OnDeviceConnectionError(object sender, DeviceErrorEventArgs e) => Clear();

        void OnDeviceDisconnected(object sender, DeviceEventArgs e) => Clear();

        void Clear()
        {
            Logger.Singleton.Info(nameof(BluetoothCharacteristicService),"Clearing characteristics");

            // Each handler is disposed before the dictionary is emptied; null entries are skipped.
            foreach ((_, BaseCharacteristicHandler value) in _currentCharacteristics)
                value?.Dispose();
            
            _currentCharacteristics?.Clear();
            // Resetting the device makes the next request refetch even for the same device.
            _currentDevice = null;
        }

        async Task<IService> GetBravodexService(IDevice device, CancellationToken token)
        {
            // Returns null instead of throwing; GetAllCharacteristics then throws at its own token
            // check.
            if (token.IsCancellationRequested)
                return null;

            try
            {
                token.ThrowIfCancellationRequested();
                
                // The token is passed to service discovery, so a cancel can end it early.
                var services = await device?.GetServicesAsync(token);

                token.ThrowIfCancellationRequested();
                
                // Takes the first service whose Id is one of the Bravodex service GUIDs.
                IService service = services?.FirstOrDefault(x => BluetoothConstants.BravodexServiceGuids.Contains(x.Id));

                return service;
            }
            catch (DeviceConnectionException ex)
            {
                // Logged and swallowed; the null return makes the caller report the service as
                // missing.
                Logger.Singleton.LogSilentException(ex);
            }
            catch (OperationCanceledException)
            {
                // Ignore, no need to log as this is expected
            }
            catch (Exception ex)
            {
                Logger.Singleton.LogSilentException(ex);
            }

            return null;
        }
    }
}
