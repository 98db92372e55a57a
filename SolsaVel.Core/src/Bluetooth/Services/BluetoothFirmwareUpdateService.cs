/*
 * Runs a device update over Bluetooth LE. Attach collects four characteristic handlers, and the
 * step methods then write commands or data and wait for a matching status code from the status
 * characteristic. The waiting uses shared state guarded by one lock: a set of expected codes, a
 * cache of codes that arrived while nothing waited, and a completion source that the notification
 * handler completes. Attach must finish and StartListeningForFirmwareStatusUpdatesAsync must run
 * first, because every step except recovery returns without acting when not listening. The
 * progress mapping orders the stages as unlock, bootloader reboot, erase, image pages, reboot,
 * update, then calibration unlock, prepare, packets and flash, reported as 0 to 100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IxMilia.Dxf;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Calibration;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Exceptions;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Utilities;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services
{
    /// <summary>
    /// The Attach and Detach overrides set up and tear down the per-connection state that every
    /// step method reads.
    /// </summary>
    public class BluetoothFirmwareUpdateService : BaseBluetoothCharacteristicService, IBluetoothFirmwareUpdateService
    {
        /// <summary>
        /// Raised with an overall percentage from 0 to 100 computed by BroadcastProgressUpdate.
        /// Handlers run synchronously on whichever thread is running the step.
        /// </summary>
        public event EventHandler<int>? OnProgressUpdated;

        private readonly ICalibrationDataTransposer _calibrationDataTransposer;
        private readonly IDeviceInfoService _deviceInfoService;

        /// <summary>
        /// Filled by Attach and cleared by Detach or by a failed attach. The as casts leave a field
        /// null if the characteristic service returns another handler type.
        /// </summary>
        private FirmwareDataCharacteristicHandler? _firmwareDataHandler;
        private CommandCharacteristicHandler? _commandHandler;
        private SerialNumberCharacteristicHandler? _serialNumberHandler;
        private FirmwareStatusCharacteristicHandler? _firmwareStatusHandler;
        
        /// <summary>
        /// Milliseconds AwaitStatusUpdateAsync waits for an expected status code before it throws
        /// ConfirmationNotRecievedException.
        /// </summary>
        private readonly int StatusCodeTimeout = 10000;
        /// <summary>
        /// Milliseconds paused after every confirmed status code, including codes found already
        /// cached, and once more at the end of the calibration prepare step.
        /// </summary>
        private readonly int StatusDelay = 150;
        /// <summary>
        /// Milliseconds paused between firmware subpage writes; zero skips the delay entirely.
        /// </summary>
        private readonly int SubpageDelay = 0;
        /// <summary>
        /// Total attempts, not extra retries: each page and each calibration packet is tried twice
        /// before the count exception is thrown.
        /// </summary>
        private readonly int MaxRetryLimit = 2;
        
        /// <summary>
        /// Equals the progress value BroadcastProgressUpdate reports for UnlockingCalibration, the
        /// first calibration stage.
        /// </summary>
        public static int FirmwareSuccessProgressCutoff = 51;

        /// <summary>
        /// Service-wide cancellation that every step links into its own token. Detach cancels it.
        /// RecoverFromBootloaderAsync and TransferFirmwareImageAsync replace it with a source
        /// linked to their caller's token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Completed with its success flag by the latest Attach, or with false by Detach. Every
        /// write and read awaits it first.
        /// </summary>
        private TaskCompletionSource<bool> _attachCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed with the matching code by OnFirmwareStatusValueUpdated, or with an empty
        /// string by Detach. Each step replaces it before sending, so a result left over from an
        /// earlier step is not taken as the new confirmation.
        /// </summary>
        private TaskCompletionSource<string> _firmwareStatusCompletionSource = new TaskCompletionSource<string>();
        /// <summary>
        /// True only after the most recent Attach succeeded, and only until Detach.
        /// </summary>
        private bool _attached = false;
        /// <summary>
        /// Gate for every step method except RecoverFromBootloaderAsync. It is reset on every
        /// attach completion, so listening must be restarted after each reconnect.
        /// </summary>
        private bool _isListeningForStatusUpdates = false;
        /// <summary>
        /// Status notifications received while no codes were expected, so a code that arrives
        /// between a write and the following wait is not lost.
        /// </summary>
        private List<FirmwareStatusEventArgs> _unconfirmedStatusEvents = new List<FirmwareStatusEventArgs>();
        /// <summary>
        /// Non-null only while AwaitStatusUpdateAsync is waiting. It is set back to null on the
        /// first match or when the cache is cleared.
        /// </summary>
        private string[]? _expectedStatusCodes = null;
        /// <summary>
        /// Static, so all instances share it. It guards the expected codes and the cache against
        /// the notification callback thread.
        /// </summary>
        private static readonly object ConfirmationCommandLock = new object();

        public BluetoothFirmwareUpdateService(IDeviceInfoService deviceInfoService,
                                              ICalibrationDataTransposer calibrationDataTransposer,
                                              IBluetoothCharacteristicService bluetoothCharacteristicService,
                                              IBluetoothConnectionService bluetoothConnectionService) : base(bluetoothCharacteristicService, bluetoothConnectionService)
        {
            _calibrationDataTransposer = calibrationDataTransposer;
            _deviceInfoService = deviceInfoService;
            
            // The extra delay is fixed once, at construction, from the platform the device info
            // service reports.
            if (_deviceInfoService.IsAndroid())
            {
                //Dotnet Maui Essenials text characteristic writes seem to be too fast on Android
                //Add to the SubpageDelay to slow down
                SubpageDelay += 25;
            }
        }

        /// <summary>
        /// Starts collecting handlers in the background and returns immediately; callers learn the
        /// outcome through _attachCompletionSource. A null device leaves the previous completion
        /// source in place, so existing waiters keep waiting on it.
        /// </summary>
        protected override void Attach(IDevice device)
        {
            if (device == null)
                return;

            // A new completion source and token are made for each attach and held in locals. The
            // background work then completes and cancels its own pair even if another Attach
            // replaces the fields in the meantime.
            var attachCompletionSource = new TaskCompletionSource<bool>();
            _attachCompletionSource = attachCompletionSource;
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;

            Task.Run(() => BluetoothTask.Run(cancellationTokenSource.Token,
                                            "BluetoothFirmwareStatusService.Attach",
                                            async () =>
                                            {
                                                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                                                // Handlers are fetched one at a time in this order,
                                                // with a cancellation check before each, so a Detach
                                                // during attach stops before the next lookup.
                                                var firmwareDataHandler = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.FirmwareData, cancellationTokenSource.Token);
                                                _firmwareDataHandler = firmwareDataHandler as FirmwareDataCharacteristicHandler;

                                                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                                                var firmwareStatusHandler = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.FirmwareStatus, cancellationTokenSource.Token);
                                                _firmwareStatusHandler = firmwareStatusHandler as FirmwareStatusCharacteristicHandler;

                                                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                                                var commandHandler = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.Command, cancellationTokenSource.Token);
                                                _commandHandler = commandHandler as CommandCharacteristicHandler;

                                                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                                                var serialNumberHandler = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.SerialNumber, cancellationTokenSource.Token);
                                                _serialNumberHandler = serialNumberHandler as SerialNumberCharacteristicHandler;
                                            },
                                            onError: (Exception e) =>
                                            {
                                                // A failure partway through nulls all four,
                                                // including those already found, so no step runs
                                                // against a half-attached device.
                                                _firmwareDataHandler = null;
                                                _firmwareStatusHandler = null;
                                                _commandHandler = null;
                                                _serialNumberHandler = null;
                                            },
                                            continueWith: (bool succeeded) =>
                                            {
                                                Logger.Singleton.Info("BluetoothFirmwareUpdateService", $"Attached ({succeeded})");

                                                // Only the attach whose completion source is still
                                                // current may set _attached. A stale attach that
                                                // finishes late cannot mark the service attached for
                                                // a newer connection.
                                                if (_attachCompletionSource == attachCompletionSource)
                                                    _attached = succeeded;
                                                // Listening is reset after every attach, successful
                                                // or not, because any earlier subscription was made
                                                // on the previous status handler.
                                                _isListeningForStatusUpdates = false;
                                                // TrySetResult tolerates Detach having already
                                                // completed this source with false.
                                                attachCompletionSource.TrySetResult(succeeded);
                                            }), _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Tears down in an order that releases waiters. The cache and expected codes are cleared,
        /// the service token is cancelled, and then both completion sources are completed, so
        /// awaiting code resumes and sees the cancellation.
        /// </summary>
        protected override void Detach()
        {
            Logger.Singleton.Info("BluetoothFirmwareUpdateService", "Detaching");

            _attached = false;
            _isListeningForStatusUpdates = false;
            ClearUnconfirmedStatusCodesCache();
            _cancellationTokenSource?.Cancel();

            _attachCompletionSource?.TrySetResult(false);

            _firmwareStatusCompletionSource.TrySetResult(""); //This will unblock anything waiting on this result
            // A fresh source means status waits after a reconnect do not see the empty string as a
            // code already received.
            _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

            _firmwareDataHandler = null;

            // Unsubscribed before the reference is dropped, so notifications from the old handler
            // no longer reach the cache.
            if (_firmwareStatusHandler != null)
                _firmwareStatusHandler.OnValueUpdated -= OnFirmwareStatusValueUpdated;
            _firmwareStatusHandler = null;

            _commandHandler = null;
            _serialNumberHandler = null;
        }

        /// <summary>
        /// Subscribes to status notifications and starts them on the device. It returns without
        /// acting if already listening, if attach failed, or if the service is not attached. It
        /// waits for any pending attach first, so it can be called right after Attach.
        /// </summary>
        public async Task StartListeningForFirmwareStatusUpdatesAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (_isListeningForStatusUpdates)
                return;

            // Links the caller's token with the service token, so a Detach also cancels the start.
            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                //Wait for attach to complete before accessing the properties
                var attachSucceeded = await _attachCompletionSource.Task;
                if (!attachSucceeded)
                    return;

                combinedTokenSource.Token.ThrowIfCancellationRequested();

                if (!_attached)
                    return;

                if (_firmwareStatusHandler != null)
                {
                    Logger.Singleton.Info("BluetoothFirmwareUpdateService", "Start listening for firmware status updates...");
                    // Set before StartUpdatesAsync, so a second call made while starting returns
                    // early instead of subscribing twice.
                    _isListeningForStatusUpdates = true;

                    // Removing before adding keeps exactly one subscription even if an earlier
                    // listen was never stopped.
                    _firmwareStatusHandler.OnValueUpdated -= OnFirmwareStatusValueUpdated;
                    _firmwareStatusHandler.OnValueUpdated += OnFirmwareStatusValueUpdated;

                    await _firmwareStatusHandler.StartUpdatesAsync(combinedTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Acts only when a handler exists and listening is on. It passes CancellationToken.None,
        /// so no step token can cancel the stop request.
        /// </summary>
        public async Task StopListeningForFirmwareStatusUpdatesAsync()
        {
            if (_firmwareStatusHandler != null && _isListeningForStatusUpdates)
            {
                Logger.Singleton.Info("BluetoothFirmwareUpdateService", "Stop listening for firmware status updates.");
                _isListeningForStatusUpdates = false;

                _firmwareStatusHandler.OnValueUpdated -= OnFirmwareStatusValueUpdated;

                await _firmwareStatusHandler.StopUpdatesAsync(CancellationToken.None);
            }
        }

        /// <summary>
        /// Unlike the other steps, it doesn't require listening and waits for no status code; it
        /// only writes the recover command to the firmware data characteristic. It replaces the
        /// service token source with one linked to the caller's token, so a later Detach cancels
        /// that source.
        /// </summary>
        public async Task RecoverFromBootloaderAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            ClearUnconfirmedStatusCodesCache();
            _firmwareStatusCompletionSource = new TaskCompletionSource<string>();
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);

            var recoverCommand = FirmwareUtilities.GetRecoverCommand();
            LogFirmwareUpdateProgressAsync($"Recovering with command: '{recoverCommand.ToHexadecimalString()}'");

            await SendFirmwareDataAsync("Recover",
                                        recoverCommand,
                                        _cancellationTokenSource.Token);

            // SendFirmwareDataAsync returns without throwing when the token is already cancelled,
            // so this check is what reports cancellation to the caller.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();

            LogFirmwareUpdateProgressAsync("Recover command sent.");
        }

        /// <summary>
        /// Reads the serial number and writes the unlock command built from it. An empty or missing
        /// serial number ends the step silently, and no status code is awaited after the write.
        /// </summary>
        public async Task UnlockFirmwareUpdateProcessAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                BroadcastProgressUpdate(FirmwareUpdateStatus.Unlocking);

                var serialNumber = await GetSerialNumber(combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                if (string.IsNullOrEmpty(serialNumber))
                    return;

                // The cache and completion source are reset before the write, as every step does,
                // so a notification caused by this command lands in a clean cache.
                ClearUnconfirmedStatusCodesCache();
                _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

                var unlockFirmwareCommand = FirmwareUtilities.GetUnlockFirmwareUpdateProcessCommand(serialNumber);
                LogFirmwareUpdateProgressAsync($"Unlocking firmware update with command: '{unlockFirmwareCommand.ToHexadecimalString()}'");

                await SendFirmwareDataAsync("Unlock",
                                            unlockFirmwareCommand,
                                            combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Unlocked firmware.");
            }
        }

        /// <summary>
        /// Sends the same unlock command as UnlockFirmwareUpdateProcessAsync; only the reported
        /// progress stage and the log text differ.
        /// </summary>
        public async Task UnlockCalibrationUpdateAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                BroadcastProgressUpdate(FirmwareUpdateStatus.UnlockingCalibration);

                var serialNumber = await GetSerialNumber(combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                if (string.IsNullOrEmpty(serialNumber))
                    return;

                ClearUnconfirmedStatusCodesCache();
                _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

                var unlockFirmwareCommand = FirmwareUtilities.GetUnlockFirmwareUpdateProcessCommand(serialNumber);
                LogFirmwareUpdateProgressAsync($"Unlocking calibration update with command: '{unlockFirmwareCommand.ToHexadecimalString()}'");

                await SendFirmwareDataAsync("Unlock",
                                            unlockFirmwareCommand,
                                            combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Unlocked calibration update.");
            }
        }

        /// <summary>
        /// Writes the calibration prepare command, waits for status 0130, then pauses StatusDelay
        /// again. AwaitStatusUpdateAsync already pauses once after confirming, so the total pause
        /// is two periods, 300 ms.
        /// </summary>
        public async Task SendCalibrationPrepareCommandAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                BroadcastProgressUpdate(FirmwareUpdateStatus.PreparingCalibration);

                ClearUnconfirmedStatusCodesCache();
                _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

                var calibratePrepareCommand = FirmwareUtilities.GetCalibrationPrepareCommand();
                LogFirmwareUpdateProgressAsync($"Sending calibration prepare command...");

                await SendFirmwareDataAsync("CalibratePrepare",
                                            calibratePrepareCommand,
                                            combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync($"Calibration prepare command sent. Awaiting status code 0130...");

                await AwaitStatusUpdateAsync(combinedTokenSource.Token, new[] { "0130" });
                combinedTokenSource.Token.ThrowIfCancellationRequested();
                LogFirmwareUpdateProgressAsync($"Status code 0130 received. Waiting for {StatusDelay}ms...");
                await Task.Delay(StatusDelay, combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();
                LogFirmwareUpdateProgressAsync($"Calibration Prepare {StatusDelay}ms wait complete");
            }
        }

        /// <summary>
        /// Last calibration step: writes the flash command, waits for status F130, and only then
        /// reports 100 percent.
        /// </summary>
        public async Task SendCalibrationFlashCommandAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                BroadcastProgressUpdate(FirmwareUpdateStatus.FlashingCalibration);

                ClearUnconfirmedStatusCodesCache();
                _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

                var calibrateFlashCommand = FirmwareUtilities.GetCalibrationFlashCommand();
                LogFirmwareUpdateProgressAsync($"Sending calibration flash command...");

                await SendFirmwareDataAsync("CalbirateFlash",
                                            calibrateFlashCommand,
                                            combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync($"Calibration flash command sent. Awaiting status code F130...");

                await AwaitStatusUpdateAsync(combinedTokenSource.Token, new[] { "F130" });
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Status code F130 received. Calibration update complete.");
                BroadcastProgressUpdate(FirmwareUpdateStatus.Complete);
            }
        }

        /// <summary>
        /// Writes the reboot-to-bootloader command and waits for status 0110. A timeout throws
        /// ConfirmationNotRecievedException and is not retried here.
        /// </summary>
        public async Task RebootModuleToBootloaderAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                BroadcastProgressUpdate(FirmwareUpdateStatus.RebootingToBootloader);

                ClearUnconfirmedStatusCodesCache();
                _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

                var rebootToBootloaderCommand = FirmwareUtilities.GetRebootToBootloaderCommand();
                LogFirmwareUpdateProgressAsync($"Rebooting to bootloader with command: '{rebootToBootloaderCommand.ToHexadecimalString()}'");

                await SendFirmwareDataAsync("Reboot",
                                            rebootToBootloaderCommand,
                                            combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Reboot to bootloader command sent. Awaiting status code 0110...");

                await AwaitStatusUpdateAsync(combinedTokenSource.Token, new[] { "0110" });
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Status code 0110 received. Module in bootloader mode.");
            }
        }

        /// <summary>
        /// Erase waits for status 1010, the same code that also confirms a firmware page in
        /// SendPageAsync. The cache is cleared before the write, so an earlier 1010 cannot confirm
        /// this step.
        /// </summary>
        public async Task EraseFlashAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                BroadcastProgressUpdate(FirmwareUpdateStatus.ErasingFlash);

                ClearUnconfirmedStatusCodesCache();
                _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

                var eraseCommand = FirmwareUtilities.GetEraseCommand();
                LogFirmwareUpdateProgressAsync($"Erasing flash with command: '{eraseCommand.ToHexadecimalString()}'");

                await SendFirmwareDataAsync("Erase",
                                            eraseCommand,
                                            combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Erase flash command sent. Awaiting status code 1010.");

                await AwaitStatusUpdateAsync(combinedTokenSource.Token, new[] { "1010" });
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Status code 1010 received. Proceeding...");
            }
        }

        /// <summary>
        /// Writes the reboot command and waits for status 0001, with one ten-second wait and no
        /// retry.
        /// </summary>
        public async Task RebootFirmwareModuleAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                BroadcastProgressUpdate(FirmwareUpdateStatus.Rebooting);

                ClearUnconfirmedStatusCodesCache();
                _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

                var rebootCommand = FirmwareUtilities.GetRebootCommand();
                LogFirmwareUpdateProgressAsync($"Rebooting with command: '{rebootCommand.ToHexadecimalString()}'");

                await SendFirmwareDataAsync("Reboot",
                                            rebootCommand,
                                            combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Reboot command sent. Awaiting status code 0001...");

                await AwaitStatusUpdateAsync(combinedTokenSource.Token, new[] { "0001" });
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Status code 0001 received. Continuing...");
            }
        }

        /// <summary>
        /// Goes through the command characteristic rather than the firmware data one, and awaits no
        /// status code, because SendCommandAsync expects the connection to drop on this command.
        /// The status cache is not cleared here.
        /// </summary>
        public async Task UpdateBluetoothFirmwareAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                BroadcastProgressUpdate(FirmwareUpdateStatus.UpdatingFirmware);

                var updateFirmwareCommand = FirmwareUtilities.GetUpdateBluetoothFirmwareCommand();
                LogFirmwareUpdateProgressAsync($"Updating bluetooth firmware with command: '{updateFirmwareCommand.ToHexadecimalString()}'");

                await SendCommandAsync(updateFirmwareCommand,
                                        combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                LogFirmwareUpdateProgressAsync("Bluetooth firmware update command sent. Awaiting dropout...");
            }
        }

        /// <summary>
        /// Sends 48 sensor indices times two sensor types, A then G, as 96 confirmed packets, and
        /// gives each packet two attempts. The transposer is initialized once from the raw sensor
        /// data, and each packet then asks it for one sensor's bytes.
        /// </summary>
        public async Task SendCalibrationDataPacketsAsync(double[][] sensorData, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!_isListeningForStatusUpdates)
                return;

            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                LogFirmwareUpdateProgressAsync("Sending calibration data packets...");

                _calibrationDataTransposer.Initialize(sensorData);

                List<string> sensorTypes = new List<string>() { "A", "G" };

                // This count of 48 must match the total that SendSensorDataAsync passes to the
                // progress mapping.
                for (int i = 0; i < 48; i++)
                {
                    foreach (var sensorType in sensorTypes)
                    {
                        // The attempt index advances only in the catch: a success breaks out, and
                        // a missed confirmation raises the index. With MaxRetryLimit 2, attempt 0
                        // fails and sets 1, then attempt 1 fails and sets 2, which throws
                        // SensorAttemptCountException for that sensor and type.
                        for (int sensorAttemptIndex = 0; sensorAttemptIndex < MaxRetryLimit;)
                        {
                            try
                            {
                                LogFirmwareUpdateProgressAsync($"Sending data for sensor {i}({sensorType})...");
                                await SendSensorDataAsync(i, sensorType, combinedTokenSource.Token);
                                combinedTokenSource.Token.ThrowIfCancellationRequested();
                                break;
                            }
                            catch (ConfirmationNotRecievedException ex)
                            {
                                // Only a missed confirmation is retried; write failures and
                                // cancellation propagate at once.
                                LogFirmwareUpdateProgressAsync($"Confirmation not received for sensorType {sensorType} and attempt {sensorAttemptIndex} of {MaxRetryLimit}");
                                Logger.Singleton.LogException(ex);

                                int newSensorAttemptIndex = sensorAttemptIndex + 1;
                                sensorAttemptIndex = newSensorAttemptIndex;
                                if (newSensorAttemptIndex >= MaxRetryLimit)
                                    throw new SensorAttemptCountException(i, sensorType, MaxRetryLimit);
                            }
                        }
                    }
                }

                LogFirmwareUpdateProgressAsync("Calibration data packets sent. Proceeding...");
            }
        }

        /// <summary>
        /// One calibration packet: resets the handshake, wraps this sensor's transposed bytes with
        /// FirmwareUtilities, writes them and waits for D230. Progress uses the zero-based index
        /// against 48, so sensor 0 reports 53 and sensor 47 reports 97 (47/48 × 45 + 53 = 97.06,
        /// truncated).
        /// </summary>
        private async Task SendSensorDataAsync(int sensorIndex, string sensorType, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ClearUnconfirmedStatusCodesCache();
            _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

            byte[] transposedData = _calibrationDataTransposer.GetSensorData(sensorType, sensorIndex);
            // The packet gets the sensor type upper-cased, while the transposer lookup receives it
            // as passed.
            byte[] wrappedData = FirmwareUtilities.GetCalibrationDataPacket(sensorIndex, sensorType.ToUpperInvariant(), transposedData);

            await SendFirmwareDataAsync($"Sensor-{sensorIndex}-{sensorType}", wrappedData, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            await AwaitStatusUpdateAsync(cancellationToken, new[] { "D230" });
            cancellationToken.ThrowIfCancellationRequested();

            BroadcastProgressUpdate(FirmwareUpdateStatus.DownloadingCalibration, sensorIndex, 48);
        }

        /// <summary>
        /// Loads the image named by FirmwareImagePath from this assembly's embedded resources,
        /// splits it into 560-byte pages and sends them in order. It returns silently when
        /// cancelled or not listening, but throws InvalidFirmwareImageException for a blank path, a
        /// missing resource or a length that isn't a whole number of pages.
        /// </summary>
        public async Task TransferFirmwareImageAsync(FirmwareVersion firmwareVersion, CancellationToken token)
        {
            if (token.IsCancellationRequested || !_isListeningForStatusUpdates)
                return;

            // Replaces the service token source with one linked only to the caller's token. The
            // whole transfer then runs on it, and a Detach cancels it.
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);

            LogFirmwareUpdateProgressAsync("Sending Firmware Image pages...");

            var path = firmwareVersion.FirmwareImagePath;
            if (string.IsNullOrWhiteSpace(path))
                throw new InvalidFirmwareImageException();

            byte[] firmwareImageData;
            using (Stream firmwareImageStream = GetFirmwareImageStream(path))
            {
                if (firmwareImageStream == null)
                    throw new InvalidFirmwareImageException();

                using (var memoryStream = new MemoryStream())
                {
                    // Reading the whole resource into memory first lets the length be checked
                    // before any page is sent.
                    await firmwareImageStream.CopyToAsync(memoryStream, 81920, _cancellationTokenSource.Token); // 81920 is the default buffer size for CopyToAsync

                    firmwareImageData = memoryStream.ToArray();
                }
            }

            if (_cancellationTokenSource.IsCancellationRequested)
                return;

            int pageLength = 560;

            // Example: a 56,000-byte image gives 100 pages, while a 56,001-byte image throws
            // before anything is written.
            if (firmwareImageData.Length % pageLength != 0)
                throw new InvalidFirmwareImageException();

            var numberofPages = firmwareImageData.Length / pageLength;

            for (var i = 0; i < numberofPages; i++)
            {
                // Cancellation between pages ends the transfer without an exception, whereas
                // cancellation inside SendPageAsync throws.
                if (_cancellationTokenSource.IsCancellationRequested)
                    return;

                // Each page starts at attempt 0; SendPageAsync handles its own retry.
                var pageAttemptIndex = 0;
                await SendPageAsync(i, pageAttemptIndex, numberofPages, pageLength, firmwareImageData, _cancellationTokenSource.Token);
            }

            LogFirmwareUpdateProgressAsync("Firmware Image Pages sent. Proceeding...");
        }

        /// <summary>
        /// Sends one page as 560 / 140 = 4 subpages of 144 bytes each, then waits for status 1010
        /// or 2010. A missed confirmation resends the whole page by calling itself with the next
        /// attempt index. With MaxRetryLimit 2, the call for attempt 2 throws
        /// PageAttemptCountException before sending anything.
        /// </summary>
        private async Task SendPageAsync(int pageIndex, int pageAttemptIndex, int totalPages, int pageLength, byte[] firmwareImageData, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            if (pageAttemptIndex >= MaxRetryLimit)
                throw new PageAttemptCountException(pageIndex, MaxRetryLimit);

            try
            {
                // Reset inside the try, so every attempt, a retry included, starts with an empty
                // cache and a fresh completion source.
                ClearUnconfirmedStatusCodesCache();
                _firmwareStatusCompletionSource = new TaskCompletionSource<string>();

                byte[] page = new byte[pageLength];
                Array.Copy(firmwareImageData, pageIndex * pageLength, page, 0, pageLength);

                int subPageLength = 140;
                int numSubPages = pageLength / subPageLength;

                LogFirmwareUpdateProgressAsync($"Page {pageIndex + 1} of {totalPages} sending {numSubPages} subpages. (Attempt {pageAttemptIndex + 1} of {MaxRetryLimit})");

                for (int j = 0; j < numSubPages; j++)
                {
                    // Each subpage begins with the same four fixed header bytes, followed by 140
                    // bytes of page data. For page index 2, subpage 1 copies image bytes 1260 to
                    // 1399.
                    byte[] subPage = new byte[subPageLength + 4]; // 140 bytes + 4 header bytes
                    subPage[0] = 90;
                    subPage[1] = 90;
                    subPage[2] = 90;
                    subPage[3] = 208;

                    Array.Copy(page, j * subPageLength, subPage, 4, subPageLength); // Copy subPage bytes after header bytes

                    await SendFirmwareDataAsync($"Subpage-{j}-{pageIndex}-{totalPages}", subPage, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    if (SubpageDelay > 0)
                    {
                        // This delay takes no token, so cancellation is noticed only after it
                        // ends.
                        await Task.Delay(SubpageDelay);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

                // Progress is reported once all subpages are written, before the confirmation
                // arrives. Page 1 of 100 gives 1/100 × 44 + 4 = 4.44, shown as 4, and the last
                // page gives 48.
                BroadcastProgressUpdate(FirmwareUpdateStatus.DownloadingFirmwareImage, pageIndex + 1, totalPages);

                // Either code confirms a page.
                await AwaitStatusUpdateAsync(cancellationToken, new[] { "1010", "2010" });
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (ConfirmationNotRecievedException ex)
            {
                LogFirmwareUpdateProgressAsync($"Confirmation not received for page {pageIndex + 1} of {totalPages}");
                Logger.Singleton.LogException(ex);

                // Retries recurse, so the attempt count travels in the argument rather than in a
                // loop variable.
                await SendPageAsync(pageIndex, pageAttemptIndex + 1, totalPages, pageLength, firmwareImageData, cancellationToken);
            }
        }

        /// <summary>
        /// Looks up an embedded resource of this assembly by its manifest name.
        /// GetManifestResourceStream returns null when no resource has that name, and the caller
        /// turns that into InvalidFirmwareImageException.
        /// </summary>
        private Stream? GetFirmwareImageStream(string path)
        {
            var assembly = typeof(BluetoothFirmwareUpdateService).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(path);
        }

        /// <summary>
        /// Returns the untrimmed serial number read from its characteristic. It returns an empty
        /// string when cancelled, when attach failed or when the service is not attached; callers
        /// treat empty as a reason to skip their step.
        /// </summary>
        private async Task<string> GetSerialNumber(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return "";

            //Wait for attach to complete before accessing the properties
            var attachSucceeded = await _attachCompletionSource.Task;
            if (!attachSucceeded)
                return "";

            if (!_attached || token.IsCancellationRequested)
                return "";

            var serialNumber = "";

            await BluetoothTask.Run(token,
                                    $"BluetoothFirmwareUpdateService.GetSerialNumber",
                                    async () =>
                                    {
                                        token.ThrowIfCancellationRequested();
                                        // The read result is kept in the outer variable because
                                        // the delegate passed to BluetoothTask.Run returns
                                        // nothing.
                                        var serialNumberResult = _serialNumberHandler?.ReadUntrimmedAsync(token);
                                        serialNumber = await serialNumberResult;
                                    },
                                    onError: null,
                                    onCancelled: null,
                                    onConnectionFailed: null,
                                    continueWith: null);

            if (token.IsCancellationRequested)
                return "";

            return serialNumber;
        }

        /// <summary>
        /// Writes one buffer to the firmware data characteristic once attach has finished, and
        /// returns silently if attach failed, the service isn't attached or the token is cancelled.
        /// A non-success result code throws SendFirmwareDataException unless cancellation was
        /// requested, in which case the code is ignored. The context names the operation in the
        /// task label, for example Subpage-0-5-100.
        /// </summary>
        private async Task SendFirmwareDataAsync(string context, byte[] firmwareData, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            //Wait for attach to complete before accessing the properties
            var attachSucceeded = await _attachCompletionSource.Task;
            if (!attachSucceeded)
                return;

            if (!_attached || token.IsCancellationRequested)
                return;

            await BluetoothTask.Run(token,
                                    $"{nameof(BluetoothFirmwareUpdateService)}.{nameof(SendFirmwareDataAsync)}.{context}",
                                    async () =>
                                    {
                                        token.ThrowIfCancellationRequested();

                                        var resultCode = await _firmwareDataHandler?.WriteAsync(firmwareData, token);
                                        if (resultCode != FirmwareDataCharacteristicHandler.SUCCESS_CODE &&
                                            !token.IsCancellationRequested)
                                        {
                                            Logger.Singleton.Error($"{nameof(BluetoothFirmwareUpdateService)}.{nameof(SendFirmwareDataAsync)}.{context}", $"Failed to send firmware data. Result Code[{resultCode}]");
                                            throw new SendFirmwareDataException();
                                        }
                                    },
                                    onError: null,
                                    onCancelled: null,
                                    onConnectionFailed: null,
                                    continueWith: null);
        }

        /// <summary>
        /// Writes to the command characteristic after the same attach checks as
        /// SendFirmwareDataAsync. The write itself gets CancellationToken.None, so once started it
        /// is not cancelled by the token.
        /// </summary>
        private async Task SendCommandAsync(byte[] commandData, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            //Wait for attach to complete before accessing the properties
            var attachSucceeded = await _attachCompletionSource.Task;
            if (!attachSucceeded)
                return;

            if (!_attached || token.IsCancellationRequested)
                return;

            await BluetoothTask.Run(token,
                                    $"BluetoothFirmwareUpdateService.SendCommandAsync",
                                    task: async () =>
                                    {
                                        token.ThrowIfCancellationRequested();

                                        try
                                        {
                                            var resultCode = await _commandHandler?.WriteAsync(commandData, CancellationToken.None);
                                            if (resultCode != CommandCharacteristicHandler.SUCCESS_CODE &&
                                                !token.IsCancellationRequested)
                                            {
                                                Logger.Singleton.Error("BluetoothFirmwareUpdateService.SendCommandAsync", $"Failed to send command data. Result Code[{resultCode}]");
                                                throw new SendCommandException();
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Any failure, including the non-success exception
                                            // thrown just above, is logged and dropped when the
                                            // bytes equal the update-firmware command, and
                                            // rethrown otherwise.
                                            var updateFirmwareCommand = FirmwareUtilities.GetUpdateBluetoothFirmwareCommand();
                                            if (commandData.SequenceEqual(updateFirmwareCommand))
                                            {
                                                //We are trying to update firmware and we probably crashed during this since we get a dropout so ignore the exception (since we expect this to happen)
                                                Logger.Singleton.Warn("CommandCharacteristicHandler", $"Exception occured during update firmware command. We expect a dropout here. Exception::{e.Message}");
                                            }
                                            else
                                            {
                                                throw e;
                                            }
                                        }
                                    });
        }

        /// <summary>
        /// Runs on the notification thread. When codes are expected, a match clears the expectation
        /// and completes the current completion source, while a non-matching code is logged and
        /// dropped, not cached. When nothing is expected, the code is cached for the next
        /// AwaitStatusUpdateAsync to find.
        /// </summary>
        private void OnFirmwareStatusValueUpdated(object sender, FirmwareStatusEventArgs e)
        {
            lock (ConfirmationCommandLock)
            {
                if (_expectedStatusCodes != null)
                {
                    var statusCode = e.StatusCode;
                    var expectedStatusCodes = _expectedStatusCodes;
                    
                    if (expectedStatusCodes?.Contains(statusCode) == true)
                    {
                        LogFirmwareUpdateProgressAsync($"Status Code {statusCode} Confirmed");
                        // Cleared before completing, so a repeat notification of the same code
                        // goes to the cache instead of completing the source a second time.
                        _expectedStatusCodes = null;
                        _firmwareStatusCompletionSource.SetResult(statusCode);
                    }
                    else
                    {
                        LogFirmwareUpdateProgressAsync($"Status Code {statusCode} isn't being waited on so ignoring. We are waiting on {string.Join(", ", _expectedStatusCodes)}");
                    }
                }
                else
                {
                    LogFirmwareUpdateProgressAsync($"Nothing waiting for {e.StatusCode} status code (yet) so caching...");
                    _unconfirmedStatusEvents.Add(e);
                }
            }
        }

        /// <summary>
        /// Called before each write, so only codes that arrive after it can confirm the step.
        /// </summary>
        private void ClearUnconfirmedStatusCodesCache()
        {
            lock (ConfirmationCommandLock)
            {
                _expectedStatusCodes = null;
                _unconfirmedStatusEvents.Clear();
            }
        }

        /// <summary>
        /// Confirms a step either from the cache or by waiting. Under the lock it first looks for
        /// an expected code among cached notifications, and if none is found it registers the codes
        /// so the handler can complete the source. A confirmed step is always followed by a
        /// StatusDelay pause, and the method returns at once when not attached or already
        /// cancelled.
        /// </summary>
        private async Task AwaitStatusUpdateAsync(CancellationToken token, params string[] expectedStatusCodes)
        {
            if (!_attached || token.IsCancellationRequested)
                return;

            var confirmationReceived = false;

            lock (ConfirmationCommandLock)
            {
                // Checking the cache and registering the expectation inside one lock means a
                // notification can't arrive in between and be neither cached nor matched.
                if (_unconfirmedStatusEvents.Any(status => expectedStatusCodes?.Contains(status.StatusCode) == true))
                {
                    LogFirmwareUpdateProgressAsync($"Status Code in {string.Join(", ", expectedStatusCodes)} already confirmed");
                    confirmationReceived = true;
                    // Monitor locks are reentrant for the same thread, so clearing from inside
                    // this lock is allowed.
                    ClearUnconfirmedStatusCodesCache();
                }
                else
                {
                    _expectedStatusCodes = expectedStatusCodes;
                }
            }

            if (confirmationReceived)
            {
                await Task.Delay(StatusDelay);
                return;
            }

            //Add timeout for waiting for status codes to arrive
            var timeout = Task.Delay(StatusCodeTimeout, token);
            // Read after the lock is released. This is the source the caller created before its
            // write, and the handler completes it.
            var firmwareStatusTask = _firmwareStatusCompletionSource.Task;

            // Wait for either the status code to be received or the timeout to occur
            await Task.WhenAny(timeout, firmwareStatusTask);

            // Cancellation, including the one Detach triggers, returns quietly instead of
            // reporting a missed confirmation.
            if (token.IsCancellationRequested)
                return;

            // Example: nothing arrives within 10,000 ms, the delay completes first, and the
            // exception lists the codes that were expected, such as 1010 and 2010 for a page.
            if (timeout.IsCompleted)
                throw new ConfirmationNotRecievedException(expectedStatusCodes.ToList());

            // After a confirmation the cache is cleared and a new source is made, so the next step
            // starts clean even if it skips its own reset.
            ClearUnconfirmedStatusCodesCache();
            _firmwareStatusCompletionSource = new TaskCompletionSource<string>();
            await Task.Delay(StatusDelay);
        }

        /// <summary>
        /// Fire-and-forget: it is async void and queues the write on the thread pool. Callers never
        /// wait for logging, and log lines are not guaranteed to appear in call order.
        /// </summary>
        private async void LogFirmwareUpdateProgressAsync(string text)
        {
            await Task.Run(() =>
            {
                Logger.Singleton.Info("BluetoothFirmwareUpdateService", text);
            });
        }

        /// <summary>
        /// Maps each stage to a fixed overall percentage. The two download stages scale page over
        /// totalPages into 4 to 48 and 53 to 98 respectively, so page and totalPages must be
        /// supplied for them. A stage not listed reports 0.
        /// </summary>
        private void BroadcastProgressUpdate(FirmwareUpdateStatus firmwareUpdateStatus, int? page = null, int? totalPages = null)
        {
            var progress = 0;
            switch (firmwareUpdateStatus)
            {
                case FirmwareUpdateStatus.Pending:
                    progress = 0;
                    break;
                case FirmwareUpdateStatus.Unlocking:
                    progress = 1;
                    break;
                case FirmwareUpdateStatus.RebootingToBootloader:
                    progress = 2;
                    break;
                case FirmwareUpdateStatus.ErasingFlash:
                    progress = 3;
                    break;
                case FirmwareUpdateStatus.DownloadingFirmwareImage:
                    // Example: page 50 of 100 gives 0.5 × 44 + 4 = 26.
                    progress = (int)((((double)page!.Value) / totalPages!.Value) * 44.0 + 4.0);
                    break;
                case FirmwareUpdateStatus.Rebooting:
                    progress = 49;
                    break;
                case FirmwareUpdateStatus.UpdatingFirmware:
                    progress = 50;
                    break;
                case FirmwareUpdateStatus.UnlockingCalibration:
                    progress = 51;
                    break;
                case FirmwareUpdateStatus.PreparingCalibration:
                    progress = 52;
                    break;
                case FirmwareUpdateStatus.DownloadingCalibration:
                    // Example: sensor index 24 of 48 gives 0.5 × 45 + 53 = 75.5, cast to 75.
                    progress = (int)((((double)page!.Value) / totalPages!.Value) * 45.0 + 53.0);
                    break;
                case FirmwareUpdateStatus.FlashingCalibration:
                    progress = 99;
                    break;
                case FirmwareUpdateStatus.Complete:
                    progress = 100;
                    break;
            }
            
            // Invoked synchronously on the calling thread; with no subscribers nothing is called.
            OnProgressUpdated?.Invoke(this, progress);
        }
    }
}
