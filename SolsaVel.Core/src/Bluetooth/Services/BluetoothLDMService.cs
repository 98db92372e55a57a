/*
 * Drives a laser distance measurement device over Bluetooth LE: Attach probes a connected device's
 * firmware version characteristic and, only when it reports an LDM, resolves the LDM data and
 * command characteristic handlers. Attach runs in the background and publishes its outcome through
 * a completion source, which every public command awaits via AssertAttached before acting.
 * Commands subscribe to LDM value updates, start notifications, then send a mode command. Each
 * reading passes through OnLDMDataValueUpdated, which completes a pending OneShotAndWait, raises
 * OnLDMData and, outside continuous mode, stops the stream. Detach cancels the shared token source
 * and clears the handlers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services
{
    public class BluetoothLDMService : BaseBluetoothCharacteristicService, IBluetoothLDMService
    {
        /// <summary>
        /// Set only by an Attach run against an LDM device and null otherwise; commands that need
        /// it throw inside BluetoothTask.Run when it is null.
        /// </summary>
        private LDMCharacteristicHandler _ldmHandler;
        private CommandCharacteristicHandler _commandHandler;
        private FirmwareVersionCharacteristicHandler _firmwareHandler;

        /// <summary>
        /// Replaced on every Attach and cancelled by Detach. Commands check its token between
        /// steps, and Attach's callbacks compare against it to tell whether their run is still the
        /// current one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Completed with the success flag by the current Attach run's final callback, or with
        /// false by Detach. AssertAttached awaits it, so a command issued during the probe waits
        /// for the probe to finish.
        /// </summary>
        private TaskCompletionSource<bool> _attachCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Replaced by OneShotAndWait and completed by the first reading that arrives afterwards;
        /// because TrySetResult is used, later readings leave it unchanged.
        /// </summary>
        private TaskCompletionSource<LDMDataEventArgs> _oneShotCompletionSource = new TaskCompletionSource<LDMDataEventArgs>();

        /// <summary>
        /// True once an Attach run finishes without error, even for a device that turns out not to
        /// be an LDM; IsActive additionally requires the LDM check.
        /// </summary>
        private bool _attached = false;
        /// <summary>
        /// Read by the value handler: while false, each reading schedules StopContinuous so the
        /// stream ends after one value.
        /// </summary>
        private bool _inContinousMode = false;

        public BluetoothLDMService(IBluetoothCharacteristicService bluetoothCharacteristicService, IBluetoothConnectionService bluetoothConnectionService) :
            base(bluetoothCharacteristicService, bluetoothConnectionService)
        {
        }

        public event EventHandler<LDMDataEventArgs> OnLDMData;
        /// <summary>
        /// Raised after each current Attach run completes, carrying IsActive, so it is false for a
        /// failed attach or a device that is not an LDM.
        /// </summary>
        public event EventHandler<bool> OnLDMReady;

        public bool IsActive { get; private set; }

        protected override void Attach(IDevice device)
        {
            // A null device leaves the previous attach state, token source and completion source
            // untouched.
            if(device == null) return;

            // Captured by the closure so the final callback can combine it with the run's success;
            // it stays false when the firmware read fails or reports a non-LDM device.
            bool ldmDeviceConnected = false;

            // A fresh source per Attach once the previous one has completed, so a result from an
            // earlier connection cannot answer waiters for this one.
            if (_attachCompletionSource.Task.IsCompleted) _attachCompletionSource = new TaskCompletionSource<bool>();
            _cancellationTokenSource = new CancellationTokenSource();
            // Locals pin this attach's sources so the closures keep referring to them after a
            // later Attach replaces the fields.
            var attachCompletionSource = _attachCompletionSource;
            var cancellationTokenSource = _cancellationTokenSource;

            // Fire and forget that yes, this is indeed a task that we want to run,
            // and we will handle the exceptions internaly instead of handling it here.
            _ = Task.Run(async () =>
            {
                // The callback taking e resets the handlers; the last callback receives a
                // succeeded flag and publishes the outcome.
                await BluetoothTask.Run(cancellationTokenSource.Token, nameof(BluetoothLDMService) + "." + nameof(Attach),
                    async () =>
                    {
                        // Uses this attach's own source, so a later Attach cannot change it.
                        var token = cancellationTokenSource.Token;
                        token.ThrowIfCancellationRequested();

                        // If every one of the following handlers are not null then it means
                        // that the device connected is an LDM
                        var bravodexCharacteristic = await CharacteristicService.GetBravodexCharacteristic(device, Models.BravodexCharacteristic.FirmwareVersion, token);
                        // A failed cast leaves the field null, which the check below turns into an
                        // exception that fails the whole attach.
                        _firmwareHandler = bravodexCharacteristic as FirmwareVersionCharacteristicHandler;
                        bravodexCharacteristic = null;

                        token.ThrowIfCancellationRequested();

                        if (_firmwareHandler == null) throw new ArgumentException("No Firmware Version characteristic handler found");

                        token.ThrowIfCancellationRequested();

                        await _firmwareHandler.ReadAsync(token);

                        // From what the firmware team have told me, a LDM will return true while a PLM will return false.
                        // We'll use this as a way to tell the difference between PLM and LDM.
                        ldmDeviceConnected = _firmwareHandler.IsLDM;

                        // If not LDM, just clean up and return.
                        if (!ldmDeviceConnected)
                        {
                            Logger.Singleton.Info(nameof(BluetoothLDMService), "Connected to a non LDM device.");
                            _firmwareHandler = null;
                            // Returning here ends the run without an exception, so _attached can
                            // become true while IsActive stays false.
                            return;
                        }

                        token.ThrowIfCancellationRequested();

                        // The data and command handlers are only looked up after the firmware
                        // check, so a non-LDM device is never queried for them.
                        bravodexCharacteristic = await CharacteristicService.GetBravodexCharacteristic(device, Models.BravodexCharacteristic.LDM, token);
                        _ldmHandler = bravodexCharacteristic as LDMCharacteristicHandler;
                        bravodexCharacteristic = null;

                        token.ThrowIfCancellationRequested();

                        if (_ldmHandler == null) throw new ArgumentException("No LDM characteristic handler found");

                        bravodexCharacteristic = await CharacteristicService.GetBravodexCharacteristic(device, Models.BravodexCharacteristic.Command, token);
                        _commandHandler = bravodexCharacteristic as CommandCharacteristicHandler;
                        bravodexCharacteristic = null;

                        token.ThrowIfCancellationRequested();

                        if (_commandHandler == null) throw new ArgumentException("No Command characteristic handler found");

                    }, e =>
                    {
                        // A token source different from the field means a newer Attach has
                        // started; returning keeps this stale run from clearing the newer run's
                        // handlers.
                        if (cancellationTokenSource != _cancellationTokenSource) return;
                        IsActive = false;
                        _firmwareHandler = null;
                        _ldmHandler = null;
                        _commandHandler = null;
                    }, null, null, succeeded =>
                    {
                        // An uncompleted source is reused by the next Attach, so without this
                        // check a stale run could answer the newer attach's waiters with its own
                        // result.
                        if (cancellationTokenSource != _cancellationTokenSource) return;
                        _attached = succeeded;
                        // Example: firmware reports a non-LDM device, so succeeded is true,
                        // ldmDeviceConnected is false, IsActive becomes false and OnLDMReady is
                        // raised with false.
                        IsActive = succeeded && ldmDeviceConnected;
                        attachCompletionSource.TrySetResult(succeeded);
                        OnLDMReady?.Invoke(this, IsActive);
                    });
            }, _cancellationTokenSource.Token);
        }

        protected override void Detach()
        {
            IsActive = false;
            _attached = false;
            // Cancelling makes the running Attach and any command between steps throw at their
            // next token check.
            _cancellationTokenSource?.Cancel();
            // Releases commands waiting in AssertAttached with false; TrySetResult does nothing if
            // Attach already completed the source.
            _attachCompletionSource?.TrySetResult(false);
            // Ends a pending OneShotAndWait wait by cancelling its source.
            _oneShotCompletionSource?.TrySetCanceled();

            _firmwareHandler = null;
            _ldmHandler = null;
            _commandHandler = null;
        }

        private async Task<bool> AssertAttached(CancellationToken token)
        {
            // Checks both the caller's token and the token of the current attach.
            bool Cancelled()
            {
                if (token.IsCancellationRequested) return true;
                if (_cancellationTokenSource?.Token.IsCancellationRequested == true) return true;
                return false;
            }

            if (Cancelled()) return false;

            // This await does not observe the token; it returns when Attach's run completes or
            // Detach sets false.
            if (await _attachCompletionSource.Task == true)
            {
                // Cancellation is checked again because Detach may have run during the wait; true
                // results only when the attach succeeded, nothing is cancelled and the device is
                // an LDM.
                if (_attached && Cancelled() == false)
                {
                    if (IsActive == false) return false;
                    return true;
                }
            }

            return false;
        }

        public async Task TurnOnLaser(CancellationToken token)
        {
            if (await AssertAttached(token) == false) return;
            await BluetoothTask.Run(token, nameof(BluetoothLDMService) + "." + nameof(TurnOnLaser),
                async () =>
                {
                    token.ThrowIfCancellationRequested();
                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    // A null command handler makes this a no-op here, whereas the other commands
                    // throw in that case.
                    if (_commandHandler != null) await _commandHandler.LDMSetLaserOn(token);
                }, e =>
                {
                });
        }

        public async Task TurnOffLaser(CancellationToken token)
        {
            if (await AssertAttached(token) == false) return;
            await BluetoothTask.Run(token, nameof(BluetoothLDMService) + "." + nameof(TurnOffLaser),
                async () =>
                {
                    token.ThrowIfCancellationRequested();
                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_commandHandler != null) await _commandHandler.LDMSetLaserOff(token);
                }, e =>
                {
                });
        }

        public async Task ShutDownLaser(CancellationToken token)
        {
            if (await AssertAttached(token) == false) return; 
            await BluetoothTask.Run(token, nameof(BluetoothLDMService) + "." + nameof(ShutDownLaser),
                async () =>
                {
                    token.ThrowIfCancellationRequested();
                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_ldmHandler == null) throw new ArgumentException("LDM Handler was null");
                    // Unsubscribing before stopping notifications keeps any reading that arrives
                    // during shutdown from reaching OnLDMData.
                    _ldmHandler.OnValueUpdated -= OnLDMDataValueUpdated;
                    // CancellationToken.None keeps the caller's cancellation from leaving
                    // notifications running after the handler is removed.
                    await _ldmHandler.StopUpdatesAsync(CancellationToken.None);

                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_commandHandler == null) throw new ArgumentException("Command Handler was null");
                    await _commandHandler.LDMShutDown(token);
                }, e =>
                {
                });
        }

        public async Task OneShot(CancellationToken token)
        {
            if (await AssertAttached(token) == false) return;
            await BluetoothTask.Run(token, nameof(BluetoothLDMService) + "." + nameof(OneShot),
                async () =>
                {
                    // Cleared before subscribing so the first reading triggers StopContinuous and
                    // streaming ends after one value.
                    _inContinousMode = false;

                    token.ThrowIfCancellationRequested();
                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_ldmHandler == null) throw new ArgumentException("LDM Handler was null");
                    // Removing before adding keeps exactly one subscription however many times the
                    // commands run.
                    _ldmHandler.OnValueUpdated -= OnLDMDataValueUpdated;
                    _ldmHandler.OnValueUpdated += OnLDMDataValueUpdated;

                    // Notifications start before the mode command is sent, so the reading that
                    // command produces is not missed.
                    await _ldmHandler.StartUpdatesAsync(token);

                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_commandHandler == null) throw new ArgumentException("Command Handler was null");
                    await _commandHandler.LDMOneShotMode(token);
                }, e =>
                {
                });
        }

        public async Task<LDMDataEventArgs> OneShotAndWait(CancellationToken token)
        {
            if (await AssertAttached(token) == false) return null;
            LDMDataEventArgs result = null;
            await BluetoothTask.Run(token, nameof(BluetoothLDMService) + "." + nameof(OneShotAndWait),
                async () =>
                {
                    _inContinousMode = false;
                    // A new source per call keeps an earlier reading from answering this one; it
                    // exists before notifications start so the reading lands in it.
                    _oneShotCompletionSource = new TaskCompletionSource<LDMDataEventArgs>();

                    token.ThrowIfCancellationRequested();
                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_ldmHandler == null) throw new ArgumentException("LDM Handler was null");
                    _ldmHandler.OnValueUpdated -= OnLDMDataValueUpdated;
                    _ldmHandler.OnValueUpdated += OnLDMDataValueUpdated;

                    await _ldmHandler.StartUpdatesAsync(token);

                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_commandHandler == null) throw new ArgumentException("Command Handler was null");
                    await _commandHandler.LDMOneShotMode(token);

                    // The local copy binds the cancellation registration to this call's source
                    // even if another call replaces the field.
                    var oneShotCompletionSource = _oneShotCompletionSource;
                    // Caller cancellation or Detach cancels the source; the awaited task then
                    // throws, and the error callback leaves result null.
                    using (token.Register(() => oneShotCompletionSource.TrySetCanceled()))
                        result = await oneShotCompletionSource.Task;

                }, e =>
                {
                    result = null;
                });
            // Null when the device is not attached as an LDM, the run failed or the wait was
            // cancelled.
            return result;
        }

        public async Task StartContinuous(CancellationToken token)
        {
            if (await AssertAttached(token) == false) return;
            await BluetoothTask.Run(token, nameof(BluetoothLDMService) + "." + nameof(StartContinuous), 
                async () =>
                {
                    // Set before subscribing so the value handler does not stop the stream on the
                    // first reading.
                    _inContinousMode = true;

                    token.ThrowIfCancellationRequested();
                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_ldmHandler == null) throw new ArgumentException("LDM Handler was null");
                    _ldmHandler.OnValueUpdated -= OnLDMDataValueUpdated;
                    _ldmHandler.OnValueUpdated += OnLDMDataValueUpdated;

                    await _ldmHandler.StartUpdatesAsync(token);

                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_commandHandler == null) throw new ArgumentException("Command Handler was null");
                    await _commandHandler.LDMContinuousMode(token);
                }, e =>
                {
                    // A failed start resets the mode, so any later reading stops the stream.
                    _inContinousMode = false;
                });
        }

        public async Task StopContinuous(CancellationToken token)
        {
            if (await AssertAttached(token) == false) return;
            await BluetoothTask.Run(token, nameof(BluetoothLDMService) + "." + nameof(StopContinuous),
                async () =>
                {
                    token.ThrowIfCancellationRequested();
                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    if (_ldmHandler == null) throw new ArgumentException("LDM Handler was null");
                    _ldmHandler.OnValueUpdated -= OnLDMDataValueUpdated;

                    await _ldmHandler.StopUpdatesAsync(CancellationToken.None);

                    _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                    // The shutdown command is sent only when continuous mode was active; when the
                    // value handler schedules this after a one-shot reading, only notifications
                    // are stopped.
                    if (_inContinousMode)
                    {
                        _inContinousMode = false;
                        if (_commandHandler == null) throw new ArgumentException("Command Handler was null");
                        await _commandHandler.LDMShutDown(token);
                    }
                }, e =>
                {
                    _inContinousMode = false;
                });
        }

        private void OnLDMDataValueUpdated(object sender, LDMDataEventArgs e)
        {
            // If not in continous mode, go ahead and turn the streaming off in the LDM.
            if(_inContinousMode == false) _ = Task.Run(async () => await StopContinuous(CancellationToken.None));

            // Completes a pending OneShotAndWait with this reading; if the source has already
            // completed, nothing changes.
            _oneShotCompletionSource?.TrySetResult(e);
            // Forwards the characteristic handler's sender rather than this service.
            OnLDMData?.Invoke(sender, e);
        }
    }
}
