/*
 * Connects a measurement session to a Bluetooth device's characteristic handlers. Attach looks up
 * the firmware, command and data characteristics in the background and reports the outcome through
 * a completion source. Start waits on that outcome, subscribes to data updates, turns on
 * notifications, waits briefly and writes the start command. Stop unsubscribes, turns
 * notifications off and writes the stop command. Received data values are passed on to
 * OnDataValueUpdate subscribers. Each Attach replaces the shared cancellation token source and
 * completion source, so its callbacks compare against their own captured instances to ignore an
 * older attempt.
 */
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models.Firmware;
using Plugin.BLE.Abstractions.Contracts;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Bluetooth.Services
{
    public class BluetoothDeviceMeasureService : BaseBluetoothCharacteristicService, IBluetoothDeviceMeasureService
    {
        private CommandCharacteristicHandler _commandHandler;
        private DataCharacteristicHandler _dataHandler;
        private FirmwareVersionCharacteristicHandler _firmwareHandler;
        /// <summary>
        /// Replaced by every Attach and cancelled by Detach; Start links its token to it and Stop
        /// runs under it, so both see a detach as cancellation.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public DataReadMode DataMode { get; private set; }
        public bool IsActive { get; private set; }
        public bool IsProModule { get; private set; }
        public bool IsLDMModule { get; private set; }
        public bool IsHighDataRate { get; private set; }
        public event EventHandler<DataCommandEventArgs> OnDataValueUpdate;
        /// <summary>
        /// Holds the outcome of the latest Attach; Start awaits it, and Detach completes it with
        /// false so a waiting Start returns instead of hanging.
        /// </summary>
        private TaskCompletionSource<bool> _attachCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Set only by the success callback of the current Attach and cleared by Detach, so it also
        /// catches a detach that happens after the completion source already reported true.
        /// </summary>
        private bool _attached = false;
        public BluetoothDeviceMeasureService(IBluetoothCharacteristicService bluetoothCharacteristicService, IBluetoothConnectionService bluetoothConnectionService)
            : base(bluetoothCharacteristicService, bluetoothConnectionService)
        {
        }

        /// <summary>
        /// Attach to BravodexService
        /// Finds the characteristics for the service and sets up handlers
        /// </summary>
        /// <param name="device">Device to attach - Null is a null operation</param>
        protected override void Attach(IDevice device)
        {
            // A null device leaves the previous sources, handlers and flags untouched.
            if (device == null) return;
            var attachCompletionSource = new TaskCompletionSource<bool>();
            var cancellationTokenSource = new CancellationTokenSource();
            // Stored before the background work is queued so a Start called right after Attach
            // awaits this attempt rather than an older one.
            _attachCompletionSource = attachCompletionSource;
            _cancellationTokenSource = cancellationTokenSource;

            // Fire-and-forget: Attach returns at once, and the result arrives only through the
            // completion callback.
            _ = Task.Run(async () =>
            {
                await BluetoothTask.Run(cancellationTokenSource.Token, nameof(BluetoothDeviceMeasureService) + ".Attach", async () =>
                {
                    CancellationToken commandAttachToken = cancellationTokenSource.Token;
                    // Cancellation is checked around every awaited lookup so a Detach stops the
                    // sequence at the next step.
                    commandAttachToken.ThrowIfCancellationRequested();
                    //Firmware Version Service
                    var firmwareHandler = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.FirmwareVersion, commandAttachToken);
                    // The cast with as leaves the field null for a handler of another type, which
                    // skips both the mode detection and the command and data lookups.
                    _firmwareHandler = (firmwareHandler as FirmwareVersionCharacteristicHandler);
                    firmwareHandler = null;
                    commandAttachToken.ThrowIfCancellationRequested();
                    if (_firmwareHandler != null)
                    {
                        //Determine Mode
                        commandAttachToken.ThrowIfCancellationRequested();
                        var firmware = await _firmwareHandler.ReadAsync(commandAttachToken);
                        // Combines the firmware read with the handler's SKU so it can be compared
                        // against FloatComputationSupported below.
                        var version = new FirmwareVersion(firmware, _firmwareHandler.Sku, null);
                        var sku = _firmwareHandler.Sku;
                        // An unrecognised SKU keeps whatever DataMode was already set. BravodexOne
                        // reads floats only from FloatComputationSupported onward.
                        DataMode = sku switch
                        {
                            BluetoothConstants.BravodexSku.BravodexOne => version >= FirmwareVersion.FloatComputationSupported ? DataReadMode.M1Float : DataReadMode.M1Int32,
                            BluetoothConstants.BravodexSku.BravodexTwo => DataReadMode.M2Int16,
                            _ => DataMode,
                        };
                        // The module flags are only updated when a firmware handler is found;
                        // otherwise they keep their values from an earlier attach.
                        IsProModule = _firmwareHandler.IsPro;
                        IsHighDataRate = _firmwareHandler.IsHighRate;
                        IsLDMModule = _firmwareHandler.IsLDM;
                        commandAttachToken.ThrowIfCancellationRequested();

                        // The command characteristic is looked up only after the firmware handler,
                        // and the data characteristic only after the command handler, so a partial
                        // attach leaves the later handlers null and Start throws.
                        var commandAttach = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.Command, commandAttachToken);
                        _commandHandler = commandAttach as CommandCharacteristicHandler;
                        commandAttach = null;
                        commandAttachToken.ThrowIfCancellationRequested();

                        if (_commandHandler != null)
                        {
                            var dataAttach = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.Data, commandAttachToken);
                            _dataHandler = dataAttach as DataCharacteristicHandler;
                            dataAttach = null;
                            commandAttachToken.ThrowIfCancellationRequested();
                        }
                    }
                        
                }, 
                e =>
                {
                    // Error callback: if a newer Attach has already replaced the token source,
                    // this failure belongs to a stale attempt and must not clear the newer
                    // attempt's handlers.
                    if (_cancellationTokenSource != cancellationTokenSource)
                        return;
                    IsActive = false;
                    _firmwareHandler = null;
                    _commandHandler = null;
                    _dataHandler = null;
                }, null, null, 
                succeeded =>
                {
                    // _attached follows only the current attempt, but the captured source is
                    // always completed so anything awaiting it is released; TrySetResult tolerates
                    // Detach having already set false.
                    if (_attachCompletionSource == attachCompletionSource)
                        _attached = succeeded;
                    attachCompletionSource.TrySetResult(succeeded);
                });
                
            }, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Detaches from BLE FrameWork
        /// </summary>
        protected override void Detach()
        {
            this.IsActive = false;
            _attached = false;
            // Cancels pending Attach lookups as well as any Start running with a linked token or
            // Stop running under this token.
            _cancellationTokenSource?.Cancel();
            // Releases a Start that is still waiting for attach, making it return false.
            _attachCompletionSource?.TrySetResult(false);

            _firmwareHandler = null;
            _commandHandler = null;
            // Unsubscribes before dropping the reference so the data handler no longer raises
            // events into this service.
            if (_dataHandler != null)
                _dataHandler.OnValueUpdated -= DataValueDidUpdate;
            _dataHandler = null;
        }

        #region Start/Stop

        /// <summary>
        /// Starts the Service - Device must be Initalized before calling start
        /// </summary>
        /// <param name="token">Allows the bluetooth operation to cancel</param>
        public async Task<bool> Start(CancellationToken token)
        {
            bool success = false;
            // Waits for the background Attach to finish; false means the lookups failed, were
            // cancelled or were ended by Detach.
            if (!await _attachCompletionSource.Task)
                return false;
            if (token.IsCancellationRequested || !_attached)
                return false;
            //use Combined While Attempting, Cancel When Next Thrown is moved into the cancel token.
            using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, token))
            {
                //Start the DataReadings
                await BluetoothTask.Run(combinedTokenSource.Token, nameof(BluetoothDeviceMeasureService) + ".Start", async () =>
                {
                    // Throwing here routes to the error callback below, which reports failure.
                    if (_dataHandler == null || _commandHandler == null)
                        throw new Exception("Trying to Start BluetoothDeviceMeasurementService when Data and Command handlers are null");
                    combinedTokenSource.Token.ThrowIfCancellationRequested();
                    //Add Data Read Callback
                    _dataHandler.OnValueUpdated -= DataValueDidUpdate;
                    _dataHandler.OnValueUpdated += DataValueDidUpdate;

                    Logger.Singleton.Info(nameof(BluetoothDeviceMeasureService), $"Setting Data Handler to mode {DataMode}");
                    // The mode chosen in Attach from the SKU and firmware tells the data handler
                    // how to decode values.
                    _dataHandler.Mode = DataMode;

                    //Keep this here. anytime we startListening, we can use verboseLogging
                    Logger.Singleton.Info(nameof(BluetoothDeviceMeasureService), $"Starting BLE data updates stream");
                    // Updates are started before the start command is written, so the handler is
                    // already listening when the device begins sending.
                    await (_dataHandler?.StartUpdatesAsync(combinedTokenSource.Token) ?? Task.CompletedTask); 
                    combinedTokenSource.Token.ThrowIfCancellationRequested();

                    // Verbose logging stays on until FirstDataPacketProcessed, Stop or a failed
                    // start turns it off.
                    if (_dataHandler != null)
                        _dataHandler.VerboseLoggingEnabled = true;

                    //give the service 100ms to start up
                    int waitMilliseconds = 100;
                    Logger.Singleton.Info(nameof(BluetoothDeviceMeasureService), $"Waiting {waitMilliseconds}ms before sending start command");
                    // The delay is not given the token, so a cancellation is only noticed after
                    // the full 100 ms.
                    await Task.Delay(waitMilliseconds);
                    combinedTokenSource.Token.ThrowIfCancellationRequested();

                    //Write Command Start
                    Logger.Singleton.Info(nameof(BluetoothDeviceMeasureService), $"Sending Start Command");
                    // A missing command handler maps to CANCEL_CODE, which is not SUCCESS_CODE and
                    // therefore counts as a failure.
                    int resultCode = await (_commandHandler?.SendStart(combinedTokenSource.Token) ?? Task.FromResult(BaseCharacteristicHandler.CANCEL_CODE));
                    success = resultCode == BaseCharacteristicHandler.SUCCESS_CODE;

                    // A cancellation at this point throws even after a successful command, and the
                    // error callback then resets success to false.
                    combinedTokenSource.Token.ThrowIfCancellationRequested();
                    if (!success)
                    {
                        //stop the data updates
                        Logger.Singleton.Error(nameof(BluetoothDeviceMeasureService), "Failed to start measurement service. Stopping");
                        if (_dataHandler != null)
                        {
                            _dataHandler.VerboseLoggingEnabled = false;
                            _dataHandler.OnValueUpdated -= DataValueDidUpdate;
                            // CancellationToken.None lets the teardown finish even if the combined
                            // token is cancelled.
                            await (_dataHandler?.StopUpdatesAsync(CancellationToken.None) ?? Task.CompletedTask);
                        }
                        
                    }

                }, 
                _ => 
                { 
                    // Error callback: any exception or cancellation reports failure and removes
                    // the subscription and verbose logging set up above.
                    success = false;
                    if (_dataHandler != null)
                    {
                        _dataHandler.VerboseLoggingEnabled = false;
                        _dataHandler.OnValueUpdated -= DataValueDidUpdate;
                    }
                });
                
            }
            Logger.Singleton.Info(nameof(BluetoothDeviceMeasureService), $"Started Success={success}");
            // IsActive reflects only the outcome of the most recent Start.
            this.IsActive = success;
            return success;
        }

        /// <summary>
        /// Stop Bluetooth DeviceManager Engine
        /// </summary>
        public async Task Stop()
        {
            // IsActive is cleared before any checks, so Stop marks the service inactive even when
            // there are no handlers.
            IsActive = false;
            if (_dataHandler == null || _commandHandler == null)
                return;
            await BluetoothTask.Run(_cancellationTokenSource.Token, nameof(BluetoothDeviceMeasureService)+ ".Stop", async () =>
            {
                // Checked again inside because Detach may clear the handlers between the outer
                // check and this task running.
                if (_dataHandler == null || _commandHandler == null)
                    return;
                try
                {
                    if (_dataHandler != null)
                    {
                        _dataHandler.VerboseLoggingEnabled = false;
                        _dataHandler.OnValueUpdated -= DataValueDidUpdate;
                    }

                    Logger.Singleton.Info(nameof(BluetoothDeviceMeasureService), $"Stopping BLE data updates stream");
                    // Teardown order is unsubscribe, stop notifications, then stop command;
                    // CancellationToken.None keeps each step from being cut short.
                    await (_dataHandler?.StopUpdatesAsync(CancellationToken.None) ?? Task.CompletedTask);

                    //Write Command Stop
                    Logger.Singleton.Info(nameof(BluetoothDeviceMeasureService), $"Sending Stop Command");
                    await (_commandHandler?.SendStop(CancellationToken.None) ?? Task.CompletedTask);

                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, so Stop does not throw to its caller for a
                    // failed teardown.
                    Logger.Singleton.Error(nameof(BluetoothDeviceMeasureService), $"Error stopping service {e.Message}");
                }
            });
            Logger.Singleton.Info(nameof(BluetoothDeviceMeasureService), "Stopped");
        }

        /// <summary>
        /// Call this function when the first data packet is processed
        /// </summary>
        public void FirstDataPacketProcessed()
        {
            //stop verbose logging
            if (_dataHandler != null)
                _dataHandler.VerboseLoggingEnabled = false;
        }

        /// <summary>
        /// Handle Data Updates from Data Characteristic
        /// Passes the updates through to subscribers
        /// </summary>
        private void DataValueDidUpdate(object sender, DataCommandEventArgs e)
        {
            // Forwards the original sender and arguments unchanged; without subscribers the update
            // is dropped.
            OnDataValueUpdate?.Invoke(sender, e);
        }
        #endregion
    }
}
