/*
 * Reads a connected module's firmware version over Bluetooth, queries its double‑tap
 * configuration, and compares the version with the newest catalog entry for the same SKU to decide
 * whether an update or repair is due. Attach starts a background run that finds the firmware,
 * command and data characteristic handlers, reads the version, and completes a shared
 * TaskCompletionSource with its result. Every public query first awaits that source and checks the
 * attached flag, so queries wait for attach to finish and return Unknown after a failed attach or
 * a Detach. Detach cancels the attach token, resolves any pending waiters with false or Unknown,
 * and drops the handlers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Repositories.Interfaces;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.BravodexDevice;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services
{
    /// <summary>
    /// Fetches firmware related stats for a device
    /// </summary>
    public class BluetoothFirmwareStatusService : BaseBluetoothCharacteristicService, IBluetoothFirmwareStatusService
    {
        private readonly ICalnoFen _deviceController;
        private readonly IFirmwareVersionRepository _firmwareVersionRepository;
        private FirmwareVersionCharacteristicHandler _firmwareHandler;
        private DataCharacteristicHandler _dataHandler;
        private CommandCharacteristicHandler _commandHandler;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Replaced by each Attach and completed by that attach's run or by Detach; callers await
        /// whichever instance the field holds when they read it.
        /// </summary>
        private TaskCompletionSource<bool> _attachCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Starts with an instance so Detach and the data callback always have something to
        /// complete; each double‑tap request swaps in a new one.
        /// </summary>
        private TaskCompletionSource<DoubleTapLevel> _configCompletionSource = new TaskCompletionSource<DoubleTapLevel>();

        private bool _attached = false;
        private FirmwareVersion _currentVersion = FirmwareVersion.Unknown;
        private FirmwareVersion _latestVersion = FirmwareVersion.Unknown;

        /// <summary>
        /// These report false or Unknown until attach has found a firmware handler.
        /// </summary>
        public bool IsPro => _firmwareHandler?.IsPro ?? false;
        public bool IsHighRate => _firmwareHandler?.IsHighRate ?? false;
        public string Module => ConnectionService?.CurrentDevice?.Name;
        private BluetoothConstants.BravodexSku CurrentSku => _firmwareHandler?.Sku ?? BluetoothConstants.BravodexSku.Unknown;

        public FirmwareVersion CurrentVersion
        {
            get => _currentVersion;
            // Null is stored as Unknown, so CurrentVersion is never null.
            private set => _currentVersion = value ?? FirmwareVersion.Unknown;
        }

        public FirmwareVersion LatestVersion
        {
            get => _latestVersion;
            // Null is stored as Unknown, so LatestVersion is never null.
            private set => _latestVersion = value ?? FirmwareVersion.Unknown;
        }

        public BluetoothFirmwareStatusService(
            ICalnoFen deviceController,
            IFirmwareVersionRepository firmwareVersionRepository,
            IBluetoothCharacteristicService bluetoothCharacteristicService,
            IBluetoothConnectionService bluetoothConnectionService)
            : base(bluetoothCharacteristicService, bluetoothConnectionService)
        {
            _deviceController = deviceController;
            _firmwareVersionRepository = firmwareVersionRepository;
        }

        protected override void Attach(IDevice device)
        {
            // A null device does nothing and leaves the previous sources and token in place.
            if (device == null)
                return;

            // Each attach gets its own completion source and token, captured in locals so the
            // callbacks below act on this run even after a later Attach replaces the fields.
            var attachCompletionSource = new TaskCompletionSource<bool>();
            _attachCompletionSource = attachCompletionSource;

            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;
            Task.Run(async () =>
            {
                await BluetoothTask.Run(cancellationTokenSource.Token, "BluetoothFirmwareStatusService.Attach",
                    async () =>
                    {
                        // This attach's own token, so a later Attach cannot replace it and the
                        // Detach that cancels it stops this run.
                        var token = cancellationTokenSource.Token;
                        token.ThrowIfCancellationRequested();

                        var firmwareCharacteristic = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.FirmwareVersion, token);
                        _firmwareHandler = firmwareCharacteristic as FirmwareVersionCharacteristicHandler;

                        token.ThrowIfCancellationRequested();
                        // A device without a firmware characteristic keeps an Unknown version, and
                        // no command or data handler is looked up.
                        if (_firmwareHandler == null)
                        {
                            CurrentVersion = FirmwareVersion.Unknown;
                        }
                        else
                        {
                            var firmware = await _firmwareHandler.ReadStringAsync(token);
                            Console.WriteLine(_firmwareHandler.ToString());
                            Console.WriteLine("looking at this  " + firmware);
                            CurrentVersion = new FirmwareVersion(firmware, _firmwareHandler.Sku);
                            // Tracking is updated before the corrupt simulation, so the controller
                            // receives the version actually read from the device.
                            UpdateFirmwareVersionInBravodexModuleForTracking();

                            if (DeveloperSettings.SimulateCorruptFirmware)
                            {
                                Logger.Singleton.Warn(nameof(BluetoothFirmwareStatusService), "Simulating Corrupt Firmware");
                                CurrentVersion = FirmwareVersion.Corrupt;
                            }

                            var commandCharacteristic = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.Command, token);
                            _commandHandler = commandCharacteristic as CommandCharacteristicHandler;

                            // The data handler is only looked up when a command handler exists,
                            // because the double‑tap query needs both and throws if either is
                            // null.
                            if (_commandHandler != null && !token.IsCancellationRequested)
                            {
                                var dataCharacteristic = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.Data, token);
                                _dataHandler = dataCharacteristic as DataCharacteristicHandler;
                            }
                        }
                    },
                    e =>
                    {
                        // On any failure during attach, all handlers and both versions are
                        // cleared, so later queries see an unattached state.
                        _firmwareHandler = null;
                        _dataHandler = null;
                        _commandHandler = null;

                        CurrentVersion = FirmwareVersion.Unknown;
                        LatestVersion = FirmwareVersion.Unknown;
                    },
                    null, null, succeeded =>
                    {
                        // Only the most recent attach may set the flag, so a superseded run
                        // finishing late cannot mark the service as attached; its own source is
                        // still completed so its waiters are released.
                        if (attachCompletionSource == _attachCompletionSource)
                            _attached = succeeded;
                        attachCompletionSource.TrySetResult(succeeded);
                    });
            }, _cancellationTokenSource.Token);
        }

        protected override void Detach()
        {
            // Versions and the flag are reset before cancelling, so a query that wakes from the
            // resolved sources already sees the detached state and returns Unknown.
            CurrentVersion = FirmwareVersion.Unknown;
            LatestVersion = FirmwareVersion.Unknown;
            _attached = false;
            _cancellationTokenSource?.Cancel();
            // Completing pending sources here releases callers blocked on attach or on a config
            // reply; TrySetResult does nothing if they are already complete.
            _attachCompletionSource?.TrySetResult(false);
            _configCompletionSource?.TrySetResult(DoubleTapLevel.Unknown);

            _firmwareHandler = null;
            _dataHandler = null;
            _commandHandler = null;
        }

        private void UpdateFirmwareVersionInBravodexModuleForTracking()
        {
            // Tracking is skipped without a connected device or when the version is Unknown, so a
            // failed read never overwrites a stored version.
            if (ConnectionService?.CurrentDevice == null)
                return;

            if (CurrentVersion == FirmwareVersion.Unknown)
                return;

            _deviceController.SetModuleFirmwareVersion(ConnectionService?.CurrentDevice?.Name, CurrentVersion);
        }

        private void OnDataValueUpdated(object sender, DataCommandEventArgs e)
        {
            // Unsubscribing first makes the handler one‑shot: only the first packet after a
            // request is taken as the reply.
            if (_dataHandler != null)
                _dataHandler.OnValueUpdated -= OnDataValueUpdated;

            Logger.Singleton.Info(nameof(BluetoothFirmwareStatusService), "Received data command packet");

            // A packet that is not a valid config packet produces Unknown and leaves the saved
            // turn‑on method unchanged.
            var doubleTapLevel = DoubleTapLevel.Unknown;
            if (e.Data is ConfigDataPacket configPacket && configPacket.Valid)
            {
                doubleTapLevel = configPacket.DoubleTapSensitivity;

                // Update turn on method
                AppDeviceSettings.LastConnectedTurnOnMethod = doubleTapLevel == DoubleTapLevel.Rotate
                ? TurnOnMethod.Rotate
                : TurnOnMethod.DoubleTap;
            }

            _configCompletionSource?.TrySetResult(doubleTapLevel);
        }

        /// <summary>
        /// Returns Unknown when attach failed, the service is detached, the caller cancelled, or
        /// the exchange fails; result is only assigned once a reply has arrived.
        /// </summary>
        public async Task<DoubleTapLevel> GetCurrentDoubleTapLevelAsync(CancellationToken token)
        {
            DoubleTapLevel result = DoubleTapLevel.Unknown;
            try
            {
                var isAttachSuccess = await _attachCompletionSource.Task;
                if (!isAttachSuccess)
                    return DoubleTapLevel.Unknown;
                if (token.IsCancellationRequested || !_attached)
                    return DoubleTapLevel.Unknown;

                // Don't fetch turn on method for early firmware
                if (CurrentVersion < FirmwareVersion.DoubleTapSensitivityEnabled)
                    return DoubleTapLevel.Medium;

                // The linked token fires on either Detach or caller cancellation; its registration
                // cancels the config source, so the wait for a reply ends instead of hanging.
                using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, token);
                var configCompletionSource = new TaskCompletionSource<DoubleTapLevel>();
                _configCompletionSource = configCompletionSource;
                using var configCancellation = combinedTokenSource.Token.Register(() => configCompletionSource.TrySetCanceled());
                // The device calls inside pass only the attach token, so the caller's token takes
                // effect through the linked token and the registration above.
                await BluetoothTask.Run(combinedTokenSource.Token, $"{nameof(BluetoothFirmwareStatusService)}.GetCurrentDoubleTapLevelAsync",
                async () =>
                {
                    if (_commandHandler == null)
                        throw new Exception($"Trying to Get Turn On Method in {nameof(BluetoothFirmwareStatusService)} when command handler is null");
                    if (_dataHandler == null)
                        throw new Exception($"Trying to Get Turn On Method in {nameof(BluetoothFirmwareStatusService)} when data handler is null");

                    // Make sure to remove handler before adding - don't want it added twice
                    _dataHandler.OnValueUpdated -= OnDataValueUpdated;
                    // Subscribing before starting updates and sending the request means a reply
                    // arriving quickly is not missed.
                    _dataHandler.OnValueUpdated += OnDataValueUpdated;

                    // Config mode has to be set before updates start so incoming data is parsed as
                    // config packets.
                    _dataHandler.Mode = DataReadMode.Config;
                    await _dataHandler.StartUpdatesAsync(_cancellationTokenSource.Token);
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    await _commandHandler.RequestDoubleTapLevel(_cancellationTokenSource.Token);
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    Logger.Singleton.Info($"{nameof(BluetoothFirmwareStatusService)}.{nameof(GetCurrentDoubleTapLevelAsync)}", "Sent request for Turn On Method state. Waiting...");

                    // Completed by OnDataValueUpdated with the parsed level, by Detach with
                    // Unknown, or cancelled through the registration.
                    result = await _configCompletionSource.Task;
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    Logger.Singleton.Info($"{nameof(BluetoothFirmwareStatusService)}.{nameof(GetCurrentDoubleTapLevelAsync)}", $"Received doubleTapLevel of {result}. Stopping updates.");
                    // Updates are stopped only after a reply, so the data characteristic is left
                    // streaming when the wait fails or is cancelled.
                    await _dataHandler.StopUpdatesAsync(_cancellationTokenSource.Token);
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    Logger.Singleton.Info($"{nameof(BluetoothFirmwareStatusService)}.{nameof(GetCurrentDoubleTapLevelAsync)}", "Updates stopped.");
                },
                e =>
                {
                    Logger.Singleton.Error(nameof(BluetoothFirmwareStatusService), $"Error fetching Turn on Method state, setting to Unknown: {e.Message}");
                    Logger.Singleton.LogSilentException(e);
                    // On error or cancellation the pending source is resolved with Unknown so
                    // nothing keeps waiting on it.
                    _configCompletionSource?.TrySetResult(DoubleTapLevel.Unknown);
                }, null,
                e =>
                {
                    _configCompletionSource?.TrySetResult(DoubleTapLevel.Unknown);
                });
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(BluetoothFirmwareStatusService), $"Error trying to fetch turn on method -> {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }

            return result;
        }

        public async Task<ModuleFirmwareStatus> CheckModuleFirmwareStatusAsync(CancellationToken token)
        {
            try
            {
                // Each step below re‑checks cancellation and the attached flag, because a Detach
                // may happen during any await.
                var isAttachSuccess = await _attachCompletionSource.Task;
                if (!isAttachSuccess)
                    return ModuleFirmwareStatus.Unknown;
                if (token.IsCancellationRequested || !_attached)
                    return ModuleFirmwareStatus.Unknown;

                // The version is read again from the device on every check rather than reusing the
                // value from attach.
                await GetCurrentFirmwareVersionAsync(token);
                if (CurrentVersion == FirmwareVersion.Unknown)
                    return ModuleFirmwareStatus.Unknown;
                if (token.IsCancellationRequested || !_attached)
                    return ModuleFirmwareStatus.Unknown;

                var isCorrupt = CurrentVersion == FirmwareVersion.Corrupt;
                // A corrupt version is reported as needing repair before the catalog is consulted.
                if (isCorrupt)
                    return ModuleFirmwareStatus.NeedsRepair;

                if (token.IsCancellationRequested || !_attached)
                    return ModuleFirmwareStatus.Unknown;

                FirmwareVersion latestVersion;
                // Returns Unknown when no catalog entry matches the SKU; the two patch checks
                // below still run in that case.
                latestVersion = await GetLatestFirmwareVersionAsync(token);

                // M2 Pro Charging Patch
                if (CheckM2ProChargingIssue())
                    return ModuleFirmwareStatus.UpdateAvailable;

                if (CheckM1NoRotateSupport())
                    return ModuleFirmwareStatus.UpdateAvailable;

                if (token.IsCancellationRequested || !_attached || latestVersion == null || !latestVersion.IsValid)
                    return ModuleFirmwareStatus.Unknown;

                // When a prompt toggle is off for the module's SKU, the module is reported up to
                // date whatever the catalog holds.
                if (!FeatureToggle.PromptM1UsersForFirmareUpdate && _firmwareHandler.Sku == BluetoothConstants.BravodexSku.BravodexOne)
                    return ModuleFirmwareStatus.UpToDate;

                if (!FeatureToggle.PromptM2UsersForFirmareUpdate && _firmwareHandler.Sku == BluetoothConstants.BravodexSku.BravodexTwo)
                    return ModuleFirmwareStatus.UpToDate;

                // Only reached when the M2 toggle is on, because the M2 check above already
                // returns for every BravodexTwo, Pro or not.
                if (!FeatureToggle.PromptM2ProUsersForFirmareUpdate && _firmwareHandler.Sku == BluetoothConstants.BravodexSku.BravodexTwo && IsPro)
                    return ModuleFirmwareStatus.UpToDate;

                if (token.IsCancellationRequested || !_attached)
                    return ModuleFirmwareStatus.Unknown;

                // A catalog entry for another SKU is never offered as an update.
                if (CurrentVersion.Sku != LatestVersion.Sku)
                    return ModuleFirmwareStatus.UpToDate;

                // For example, a catalog maximum above the device's version for the same SKU gives
                // UpdateAvailable; an equal or lower one falls through.
                if (latestVersion > CurrentVersion)
                    return ModuleFirmwareStatus.UpdateAvailable;

                // The developer setting forces the update prompt even when the device already has
                // the latest version.
                return DeveloperSettings.RepeatFirmwareUpdates
                    ? ModuleFirmwareStatus.UpdateAvailable
                    : ModuleFirmwareStatus.UpToDate;
            }
            catch (OperationCanceledException)
            {
                Logger.Singleton.Warn(nameof(BluetoothFirmwareStatusService), "Fetching firmare status was cancelled");
                return ModuleFirmwareStatus.Unknown;
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(BluetoothFirmwareStatusService), $"Error checking current Firmware Status: {e.Message}");
                Logger.Singleton.LogException(e);
                return ModuleFirmwareStatus.Unknown;
            }
        }

        private bool CheckM2ProChargingIssue()
        {
            // True only for a Pro module of the BravodexTwo SKU whose version is below the
            // charging‑fix version.
            if (_firmwareHandler?.IsPro != true || _firmwareHandler.Sku != BluetoothConstants.BravodexSku.BravodexTwo)
                return false;

            return CurrentVersion < FirmwareVersion.M2ProChargingFix;
        }

        private bool CheckM1NoRotateSupport()
        {
            // True only for a BravodexOne module whose version is below the version that enabled
            // rotate.
            if (_firmwareHandler.Sku != BluetoothConstants.BravodexSku.BravodexOne)
                return false;

            return CurrentVersion < FirmwareVersion.RotateSupportEnabled;
        }

        /// <summary>
        /// Updates CurrentVersion as a side effect and returns it; on error or cancellation it
        /// becomes Unknown, which callers treat as no status.
        /// </summary>
        public async Task<FirmwareVersion> GetCurrentFirmwareVersionAsync(CancellationToken token)
        {
            var isAttachSuccess = await _attachCompletionSource.Task;
            if (!isAttachSuccess)
                return FirmwareVersion.Unknown;
            if (token.IsCancellationRequested || !_attached)
                return FirmwareVersion.Unknown;

            using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, token);
            await BluetoothTask.Run(combinedTokenSource.Token, $"{nameof(BluetoothFirmwareStatusService)}.{nameof(GetCurrentFirmwareVersionAsync)}",
            async () =>
            {
                if (_firmwareHandler == null)
                    throw new Exception($"Trying to Get Firmware Version in {nameof(BluetoothFirmwareStatusService)} when firmware handler is null");

                // Both the caller's token and the attach token are checked around the read, so a
                // Detach during the read discards its result.
                combinedTokenSource.Token.ThrowIfCancellationRequested();
                var firmware = await _firmwareHandler.ReadStringAsync(combinedTokenSource.Token);
                combinedTokenSource.Token.ThrowIfCancellationRequested();

                Logger.Singleton.Info(nameof(BluetoothFirmwareStatusService), $"Current Firmware Version: {firmware}");
                CurrentVersion = new FirmwareVersion(firmware, _firmwareHandler.Sku);
                UpdateFirmwareVersionInBravodexModuleForTracking();

                // As in attach, the simulated corrupt value replaces the version only after
                // tracking received the real one.
                if (DeveloperSettings.SimulateCorruptFirmware)
                {
                    Logger.Singleton.Warn(nameof(BluetoothFirmwareStatusService), "Simulating Corrupt Firmware");
                    CurrentVersion = FirmwareVersion.Corrupt;
                }
            },
            e =>
            {
                Logger.Singleton.Error(nameof(BluetoothFirmwareStatusService), $"Error fetching Firmware Version, setting to Unknown: {e.Message}");
                Logger.Singleton.LogSilentException(e);
                CurrentVersion = FirmwareVersion.Unknown;
            }, null,
            e =>
            {
                Logger.Singleton.Warn(nameof(BluetoothFirmwareStatusService), "Firmware Version fetch cancelled - returning Unknown");
                CurrentVersion = FirmwareVersion.Unknown;
            });

            return CurrentVersion;
        }

        private async Task<FirmwareVersion> GetLatestFirmwareVersionAsync(CancellationToken token)
        {
            // The cached latest version is reused only while it is known and matches the current
            // SKU, so switching to a module with a different SKU fetches again.
            if (LatestVersion != null && LatestVersion != FirmwareVersion.Unknown && LatestVersion.Sku == CurrentSku)
                return LatestVersion;

            var allFirmwareVersions = await _firmwareVersionRepository.GetAvailableFirmwareVersionsAsync(token);
            // Catalog entries are filtered to the current SKU and the highest by FirmwareVersion's
            // ordering is kept; a null list or no matching entry falls back to Unknown.
            LatestVersion = allFirmwareVersions?.Where(x => x.Sku == CurrentSku)?.Max() ?? FirmwareVersion.Unknown;
            return LatestVersion;
        }
    }
}
