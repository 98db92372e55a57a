/*
 * Tracks the device the BLE adapter last reported as connected, in CurrentDevice, and re-raises
 * the adapter's connection events together with a lost connection inferred from Android Bluetooth
 * state changes and a disconnect on sign-out. Connect and reconnect calls go through
 * BluetoothTask.Run, but first wait for any disconnect still pending on
 * DisconnectCompletionSource. Disconnect creates that source, and the disconnected, lost and error
 * handlers complete it, so the handlers and the connect calls share it along with CurrentDevice. A
 * passive disconnect starts a cancellable timer that ends in Disconnect; Disconnect and those
 * three handlers cancel a pending timer.
 */
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using SolsaVel.Core.Services;
/// STANDARD IMPORTS
using System;

namespace SolsaVel.Core.Bluetooth.Services
{
    public class BluetoothConnectionService : IBluetoothConnectionService
    {

#region Callback/User Events
        /// <summary>
        /// Each of these events is raised from the matching adapter handler after CurrentDevice has
        /// been updated; DeviceConnectionLost can also come from a Bluetooth state change, with the
        /// state service as sender.
        /// </summary>
        public event EventHandler<DeviceEventArgs> DeviceConnected;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionError;

        /// <summary>
        /// Null after a disconnect, loss or error; while null, Disconnect, DisconnectPassively and
        /// DisconnectOnBackground do nothing.
        /// </summary>
        public IDevice CurrentDevice { get; private set; }
        #endregion

        private readonly IAdapter _bleAdapter;
        private readonly IAnalyticsService _analyticsService;
        private readonly ILoginController _loginController;
        private readonly IBluetoothStateService _bleStateService;
        private readonly IDeviceInfoService _deviceInfoService;

        public BluetoothConnectionService(IAnalyticsService analyticsService, ILoginController accountService, IAdapter bleAdapter, IBluetoothStateService bluetoothStateService, IDeviceInfoService deviceInfoService)
        {
            _analyticsService = analyticsService;
            _bleAdapter = bleAdapter;
            _loginController = accountService;
            _bleStateService = bluetoothStateService;
            _deviceInfoService = deviceInfoService;
            // Handlers are attached before the constructor returns, so adapter events can arrive
            // from then on.
            HookupCallbacks();
        }

        private void HookupCallbacks()
        {
            _bleAdapter.DeviceConnected += OnDeviceConnected;
            _bleAdapter.DeviceConnectionLost += OnDeviceConnectionLost;
            _bleAdapter.DeviceDisconnected += OnDeviceDisconnected;
            _bleAdapter.DeviceConnectionError += OnDeviceConnectionError;
            _bleStateService.BluetoothStateChanged += OnBluetoothStateChanged;
            _loginController.DidSignOut += OnSignOut;
        }

        /// <summary>
        /// Disconnect runs on the thread pool and its task is not awaited, so a failed disconnect
        /// does not reach whoever raised DidSignOut.
        /// </summary>
        private void OnSignOut(object sender, EventArgs e) => Task.Run(Disconnect);

        private void OnBluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            // Only on Android and only with a device current: any new state other than TurningOn,
            // On or TurningOff, for example Off, is treated as a lost connection, with the state
            // written into the error message.
            if (_deviceInfoService.IsAndroid() && CurrentDevice != null && e.NewState != BluetoothState.TurningOn && e.NewState != BluetoothState.On && e.NewState != BluetoothState.TurningOff)
            {
                OnDeviceConnectionLost(sender, new DeviceErrorEventArgs
                {
                    Device = CurrentDevice,
                    ErrorMessage = $"Bluetooth State Changed - {e.NewState}"
                });
            }
        }

        #region Callback/User Events
        private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            Logger.Singleton.Warn(nameof(BluetoothConnectionService), $"Device Connection to {e.Device.Name} Disconnected");
            CancelPassiveDisconnect();
            CurrentDevice = null;
            // True marks a clean disconnect; the lost and error handlers complete the same source
            // with false.
            DisconnectCompletionSource?.TrySetResult(true);
            DeviceDisconnected?.Invoke(sender, e);
        }

        private void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            // When raised from a state change, e.Device is the non-null CurrentDevice, so reading
            // Name here is safe in that path.
            Logger.Singleton.Error(nameof(BluetoothConnectionService), $"Device Connection to {e.Device.Name} Lost, with error {e.ErrorMessage}");
            CancelPassiveDisconnect();
            // This service only ever sets the "any" flag; OnDeviceConnected clears just the
            // last-device flag.
            BluetoothConstants.HasLostConnectionToAnyBleDevice = true;
            BluetoothConstants.HasLostConnectionToLastConnectedBleDevice = true;
            CurrentDevice = null;
            DisconnectCompletionSource?.TrySetResult(false);
            DeviceConnectionLost?.Invoke(sender, e);
        }

        private void OnDeviceConnectionError(object sender, DeviceErrorEventArgs e)
        {
            Logger.Singleton.Error(nameof(BluetoothConnectionService), $"BLE connection to device failed - {e.ErrorMessage}");

            CancelPassiveDisconnect();
            CurrentDevice = null;
            // Here subscribers run before waiters on the disconnect source are released, the
            // reverse of the other two handlers.
            DeviceConnectionError?.Invoke(sender, e);
            DisconnectCompletionSource?.TrySetResult(false);
            _analyticsService.Track(AnalyticsConstants.SystemEvents.BluetoothDeviceConnectionErrorEvent);
        }

        private void OnDeviceConnected(object sender, DeviceEventArgs e)
        {
            Logger.Singleton.Info(nameof(BluetoothConnectionService), $"Connected to device {e.Device.Name}");
            BluetoothConstants.HasConnectedToABleDevice = true;
            // Cleared on each new connection so the flag describes only the most recent link.
            BluetoothConstants.HasLostConnectionToLastConnectedBleDevice = false;
            CurrentDevice = e.Device;
            DeviceConnected?.Invoke(sender, e);
        }
        #endregion

        public async Task ConnectAsync(IDevice device, Action<DeviceConnectionException> onConnectionFailed = null, Action<Exception> onCancelled = null, Action<Exception> onError = null, Action<bool> continueWith = default, CancellationToken cancellationToken = default)
        {
            // A disconnect that has started but not yet been confirmed by a handler must finish
            // before a new connection is attempted.
            if (DisconnectCompletionSource?.Task?.IsCompleted == false)
            {
                Logger.Singleton.Warn($"{nameof(BluetoothConnectionService)}.{nameof(ConnectAsync)}", "Trying to connect while still disconnecting. Waiting...");

                // If a later Disconnect call cancelled this source, this await throws
                // OperationCanceledException out of ConnectAsync.
                await DisconnectCompletionSource.Task;

                Logger.Singleton.Warn($"{nameof(BluetoothConnectionService)}.{nameof(ConnectAsync)}", "Disconnect complete. Continuing...");

            }
            // The callbacks are passed through to BluetoothTask.Run in the order onError,
            // onConnectionFailed, onCancelled, continueWith.
            await BluetoothTask.Run(cancellationToken, $"{nameof(BluetoothConnectionService)}.{nameof(ConnectAsync)}",
                () =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Plugin.BLE parameters: auto-connect off, BLE transport forced, no connection
                    // parameter set.
                    var connectParameterSet = new ConnectParameters(false, true, ConnectionParameterSet.None);
                    return _bleAdapter.ConnectToDeviceAsync(device, connectParameterSet, cancellationToken);
                }, onError, onConnectionFailed, onCancelled, continueWith);
        }

        private TaskCompletionSource<bool> DisconnectCompletionSource { get; set; }

        /// <summary>
        /// Connects by the device's known GUID, so no IDevice from a scan is needed; the wait on a
        /// pending disconnect matches ConnectAsync.
        /// </summary>
        public async Task ReconnectAsync(Guid guid, Action<DeviceConnectionException> onConnectionFailed = null, Action<Exception> onCancelled = null, Action<Exception> onError = null, Action<bool> continueWith = default, CancellationToken cancellationToken = default)
        {
            if (DisconnectCompletionSource?.Task?.IsCompleted == false)
            {
                Logger.Singleton.Warn($"{nameof(BluetoothConnectionService)}.{nameof(ReconnectAsync)}", "Trying to reconnect while still disconnecting. Waiting...");

                await DisconnectCompletionSource.Task;

                Logger.Singleton.Warn($"{nameof(BluetoothConnectionService)}.{nameof(ReconnectAsync)}", "Disconnect complete. Continuing...");
            }

            await BluetoothTask.Run(cancellationToken, $"{nameof(BluetoothConnectionService)}.{nameof(ReconnectAsync)}",
                () =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var connectParameterSet = new ConnectParameters(false, true, ConnectionParameterSet.None);

                    // The native known-device call is used whenever the adapter derives from
                    // AdapterBase; other adapters go through the interface method.
                    if (_bleAdapter is AdapterBase adapterBase)
                    {
                        return adapterBase.ConnectToKnownDeviceNativeAsync(guid, connectParameterSet, cancellationToken);
                    }
                    else
                    {
                        return _bleAdapter.ConnectToKnownDeviceAsync(guid, connectParameterSet, cancellationToken);
                    }
                }, onError, onConnectionFailed, onCancelled, continueWith);
        }

        /// <summary>
        /// Returns a completed task when no device is current; otherwise the returned task follows
        /// the adapter call, while DisconnectCompletionSource tracks when a handler confirms the
        /// link is gone.
        /// </summary>
        public Task Disconnect()
        {
            CancelPassiveDisconnect();
            if (CurrentDevice == null) return Task.CompletedTask;


            // Waiters on an earlier disconnect are released by cancellation. The fresh source is
            // completed by the disconnected, lost or error handlers, or below when the device is
            // already gone or the disconnect call fails: true for a clean disconnect, false otherwise.
            DisconnectCompletionSource?.TrySetCanceled();
            var completionSource = new TaskCompletionSource<bool>();
            DisconnectCompletionSource = completionSource;

            return BluetoothTask.Run(CancellationToken.None, nameof(BluetoothConnectionService) + "." + nameof(Disconnect),
                () =>
                {
                    // Checked again because a handler may have cleared CurrentDevice between the
                    // call and the queued task running.
                    if (CurrentDevice == null)
                    {
                        completionSource.TrySetResult(false);
                        return Task.CompletedTask;
                    }
                    // On success the source is left for OnDeviceDisconnected to complete with
                    // true; on fault or cancellation it is completed with false, and Unwrap still
                    // hands the original outcome to the caller.
                    return _bleAdapter.DisconnectDeviceAsync(CurrentDevice).ContinueWith(t =>
                    {
                        if (t.IsFaulted || t.IsCanceled) completionSource.TrySetResult(false);
                        return t;
                    }).Unwrap();
                });
        }


        /// <summary>
        /// No-op without a device; any earlier timer is cancelled and disposed first, so only the
        /// latest call can disconnect.
        /// </summary>
        public void DisconnectPassively(int minTimeMS = 0)
        {
            if (CurrentDevice == null) return;

            if (_passiveDisconnectTokenSource != null)
            {
                _passiveDisconnectTokenSource.Cancel();
                _passiveDisconnectTokenSource.Dispose();
                _passiveDisconnectTokenSource = null;
            }

            _passiveDisconnectTokenSource = new CancellationTokenSource();

            // Not awaited, so the caller returns at once and the timer runs in the background.
            Task.Run(() => DisconnectAfterSleepTimer(minTimeMS));
        }
        /// <summary>
        /// Only cancels; the source is disposed and replaced by DisconnectPassively or
        /// DisconnectAfterSleepTimer.
        /// </summary>
        public void CancelPassiveDisconnect()
        {
            Logger.Singleton.Info(nameof(BluetoothConnectionService), "Cancelling any passive disconnect");
            _passiveDisconnectTokenSource?.Cancel();
        }
        
        async Task DisconnectAfterSleepTimer(int minTime = 0)
        {
            // The longer of the caller's minimum and the sleep-timer setting wins: minimum 5000 ms
            // with a setting of 30000 ms gives 30000 ms, logged as "30s".
            var timerMs = Math.Max(minTime, MeasurementModeOptionSettings.GetDeviceSleepTimerInMS());
            Logger.Singleton.Info(nameof(BluetoothConnectionService), $"Starting Passive Disconnect with {timerMs / 1000}s");
            // A cancellation during the delay makes Task.Delay throw, ending this task before the
            // disconnect.
            await Task.Delay(timerMs, _passiveDisconnectTokenSource.Token);

            // Covers a cancellation that arrives after the delay has finished but before the
            // disconnect starts.
            if (_passiveDisconnectTokenSource?.IsCancellationRequested ?? false) return;

            // Cleared before Disconnect so its call to CancelPassiveDisconnect finds no timer
            // left.
            if (_passiveDisconnectTokenSource != null)
            {
                _passiveDisconnectTokenSource.Dispose();
                _passiveDisconnectTokenSource = null;
            }
            Logger.Singleton.Info(nameof(BluetoothConnectionService), $"Disconnecting device passively as timer of {timerMs / 1000}s has expired");
            await Disconnect();
        }
        
        CancellationTokenSource _passiveDisconnectTokenSource;

        /// <summary>
        /// Disconnects only when a device is current, awaiting the full Disconnect task.
        /// </summary>
        public async Task DisconnectOnBackground()
        {
            if (CurrentDevice != null)
            {
                Logger.Singleton.Info(nameof(BluetoothConnectionService), "Disconnecting as the app has been backgrounded.");
                await Disconnect();
            }
        }
    }
}
