/*
 * Polls the battery characteristic of a connected Bluetooth device and broadcasts each reading.
 * Attach finds the battery characteristic handler, reads it once and starts a repeating timer;
 * each tick reads again through GetCurrentBatteryLevelAsync, stores the value in
 * BluetoothConstants.CurrentBattery and publishes it through the messenger. The first critical
 * reading also shows a toast. Detach cancels pending work, resolves the pending attach with false
 * and tears the timer down. A static semaphore serialises timer creation, teardown, pausing and
 * tick handling, and Pause and Resume only set a flag and queue the timer update, so they return
 * before it takes effect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.Bluetooth.Services
{
    public class BluetoothBatteryService : BaseBluetoothCharacteristicService, IBluetoothBatteryService
    {
        /// <summary>
        /// Static, so one lock is shared by every instance; a count of 1 makes it a mutex.
        /// SemaphoreSlim is not reentrant, so code already holding it calls StopAndCleanupTimer
        /// directly rather than StopTimer or StartTimer.
        /// </summary>
        private static SemaphoreSlim Lock = new SemaphoreSlim(1, 1);
        private readonly IMvxMessenger _messengerService;
        private readonly IToastService _toastService;
        /// <summary>
        /// Interval in milliseconds: a reading every five seconds while the timer is enabled.
        /// </summary>
        private const int BatteryTimerDuration = 5000;
        private BatteryCharacteristicHandler? _batteryHandler;
        private System.Timers.Timer? _batteryTimer = null;
        private CancellationTokenSource? _connectCancellationSource;
        private CancellationTokenSource? _timerCancellationSource;
        private CancellationTokenSource? _fetchCancellationSource;
        /// <summary>
        /// Starts unresolved, so a GetCurrentBatteryLevelAsync call made before any Attach waits
        /// until its own token is cancelled. Attach replaces it for each connection.
        /// </summary>
        private TaskCompletionSource<bool> _attachCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Limits the critical-battery toast to one until StopTimer clears the flag.
        /// </summary>
        private bool _lowBatteryAlertSent = false;
        private bool _attached = false;
        
        private bool IsPaused { get; set; }

        public BluetoothBatteryService(IMvxMessenger messengerService, IToastService toastService,
            IBluetoothCharacteristicService bluetoothCharacteristicService,
            IBluetoothConnectionService bluetoothConnectionService) : base(bluetoothCharacteristicService,
            bluetoothConnectionService)
        {
            _messengerService = messengerService;
            _toastService = toastService;
        }

        protected override void Attach(Plugin.BLE.Abstractions.Contracts.IDevice device)
        {
            if (device == null)
                return;
            
            // The new completion source and cancellation source are kept in locals so the closures
            // below always use this attach's objects, even if a later Attach or Detach replaces
            // the fields.
            var attachCompletionSource = new TaskCompletionSource<bool>();
            _attachCompletionSource = attachCompletionSource;
            var connectCancellationSource = new CancellationTokenSource();
            _connectCancellationSource = connectCancellationSource;
            _ = Task.Run(async () => await BluetoothTask.Run(
                                            token: connectCancellationSource.Token,
                                            callingFunction: nameof(BluetoothBatteryService) + "." + nameof(Attach),
                                            task: async () =>
                                            {
                                                var token = connectCancellationSource.Token;
                                                token.ThrowIfCancellationRequested();
                                                // The `as` cast gives null for a missing handler or
                                                // one of another type, and the task then ends
                                                // without reading or starting the timer.
                                                _batteryHandler = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.Battery, token) as BatteryCharacteristicHandler;
                                                if (_batteryHandler == null)
                                                    return;

                                                token.ThrowIfCancellationRequested();
                                                var response = await _batteryHandler.ReadAsync(token);
                                                IBluetoothBatteryEvent? batteryLevel = response;

                                                token.ThrowIfCancellationRequested();
                                                // StartTimer queues its work on the thread pool, so
                                                // the timer may start after this task has already
                                                // completed.
                                                StartTimer(batteryLevel);
                                            },
                                            onError: e =>
                                            {
                                                // On failure the timer is torn down and the handler
                                                // dropped, so ticks that are already queued find no
                                                // handler and do nothing.
                                                StopTimer();
                                                _batteryHandler = null;
                                            },
                                            continueWith: succeeded =>
                                            {
                                                // Only the newest attach may set _attached. For
                                                // example, if a first Attach finishes after a second
                                                // one began, the first still resolves its own
                                                // completion source, releasing its waiters, but
                                                // leaves _attached to the second.
                                                if (_attachCompletionSource == attachCompletionSource)
                                                    _attached = succeeded;
                                                attachCompletionSource.TrySetResult(succeeded);
                                            }
                                          ), _connectCancellationSource.Token);
        }

        protected override void Detach()
        {
            // Cleared first so a GetCurrentBatteryLevelAsync call already past its attach wait
            // returns null at its _attached check.
            _attached = false;
            
            _connectCancellationSource?.Cancel();
            _timerCancellationSource?.Cancel();
            _fetchCancellationSource?.Cancel();
            // Resolving with false releases callers waiting on the attach; TrySetResult has no
            // effect if the attach task already resolved it.
            _attachCompletionSource?.TrySetResult(false);

            StopTimer();
            _batteryHandler = null;
        }

        public void Pause()
        {
            Logger.Singleton.Trace(nameof(BluetoothBatteryService), $"Pausing battery sync (IsNull={_batteryTimer == null}, IsAttached={_attached}, IsActive={_batteryTimer?.Enabled ?? false})");
            IsPaused = true;
            // Queued and applied under the lock, so it cannot interleave with timer creation or a
            // tick.
            _ = Task.Run(async () => await SetTimerPauseState());
        }

        public void Resume()
        {
            Logger.Singleton.Trace(nameof(BluetoothBatteryService), $"Resuming battery sync (IsNull={_batteryTimer == null}, IsAttached={_attached}, IsActive={_batteryTimer?.Enabled ?? false})");
            IsPaused = false;
            _ = Task.Run(async () => await SetTimerPauseState());
        }

        /// <summary>
        /// Applies IsPaused to the current timer. If no timer exists, nothing changes here, but
        /// StartTimer reads IsPaused when it creates one, so a pause made before the timer exists
        /// still holds.
        /// </summary>
        private async Task SetTimerPauseState()
        {
            await Lock.WaitAsync();
            try
            {   
                if (_batteryTimer != null)
                {
                    _batteryTimer.Enabled = !IsPaused;
                    Logger.Singleton.Info(nameof(BluetoothBatteryService), $"Battery Timer Enabled: {_batteryTimer.Enabled}");
                }
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(BluetoothBatteryService), "Error " + (IsPaused ? "pausing" : "resuming") + " battery timer " + e.Message);
                Logger.Singleton.LogSilentException(e);
            }   
            finally
            {
                Lock.Release();
            }
        }

        private void StartTimer(IBluetoothBatteryEvent? batteryLevel)
        {
            _ = Task.Run(async () =>
            {
                await Lock.WaitAsync();
                try
                {   
                    // Rechecked under the lock because Detach may have cleared the handler after
                    // the attach task read it; the exception goes to the catch below and no timer
                    // is created.
                    if (_batteryHandler == null)
                    {
                        Logger.Singleton.Error(nameof(BluetoothBatteryService), "Cancelling Battery Monitor start as batteryHandler is null (Disconnected already?).");
                        throw new Exception("Battery Handler is null when trying to start Battery Monitor");
                    }
                    
                    // A second start replaces the running timer instead of leaving two timers
                    // firing.
                    if (_batteryTimer != null)
                    {
                        Logger.Singleton.Warn(nameof(BluetoothBatteryService), "Starting Battery Monitor when one is already running.");
                        StopAndCleanupTimer();
                    }

                    BluetoothConstants.CurrentBattery = batteryLevel;
                    _batteryTimer = new System.Timers.Timer(BatteryTimerDuration);
                    _batteryTimer.Elapsed += OnTimerElapsed;
                    _batteryTimer.AutoReset = true;
                    _batteryTimer.Start();
                    // Start sets Enabled to true, so this line turns it back off when the service
                    // is paused.
                    _batteryTimer.Enabled = !IsPaused;

                    // The first reading is published at once rather than after the first interval.
                    Notify(batteryLevel);

                    BluetoothConstants.BatteryActive = true;
                    _messengerService.Publish(new BluetoothBatteryActiveMessage(this, true));

                    Logger.Singleton.Info(nameof(BluetoothBatteryService), "Started Battery Monitor.");
                }
                catch (Exception e)
                {
                    Logger.Singleton.Error(nameof(BluetoothBatteryService), "Error starting battery timer " + e.Message);
                    Logger.Singleton.LogSilentException(e);
                }
                finally
                {
                    Lock.Release();
                }
            });
        }

        /// <summary>
        /// Queued under the lock; also clears the low-battery flag and announces that the battery
        /// monitor is inactive.
        /// </summary>
        private void StopTimer()
        {
            _ = Task.Run(async () =>
            {
                await Lock.WaitAsync();
                try
                {
                    StopAndCleanupTimer();
                    _lowBatteryAlertSent = false;

                    BluetoothConstants.BatteryActive = false;
                    _messengerService.Publish(new BluetoothBatteryActiveMessage(this, false));

                    Logger.Singleton.Info(nameof(BluetoothBatteryService), "Stopped Battery Monitor.");
                }
                catch (Exception e)
                {
                    Logger.Singleton.Error(nameof(BluetoothBatteryService), "Error Stopping battery timer " + e.Message);
                    Logger.Singleton.LogSilentException(e);
                }
                finally
                {
                    Lock.Release();
                }
            });
        }

        /// <summary>
        /// Caller must hold Lock. The handler is unhooked before disposal, and the field is cleared
        /// because ticks check it for null.
        /// </summary>
        private void StopAndCleanupTimer()
        {
            if (_batteryTimer != null)
            {
                _batteryTimer.Elapsed -= OnTimerElapsed;
                _batteryTimer.Stop();
                _batteryTimer.Dispose();
                _batteryTimer = null;
            }
        }

        /// <summary>
        /// async void event handler, so every exception is caught inside. The handler is checked
        /// before taking the lock to skip waiting when detached, then again under the lock because
        /// Detach may run in between.
        /// </summary>
        private async void OnTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            if (_batteryHandler == null)
                return;
            
            await Lock.WaitAsync();
            try
            {
                if (_batteryHandler == null)
                    return;
                
                if (_batteryTimer == null)
                    return;

                if (_batteryTimer.Enabled && !IsPaused)
                {
                    // The timer is disabled during the read so further ticks do not queue up on
                    // the lock while a slow read runs; the finally block enables it again.
                    _batteryTimer.Enabled = false;
                    // Stored in a field so Detach can cancel this read.
                    _timerCancellationSource = new CancellationTokenSource();
                    IBluetoothBatteryEvent? batteryLevel = await GetCurrentBatteryLevelAsync(_timerCancellationSource.Token);
                    // After Detach cancels, the reading is dropped so a stale value is not
                    // published after disconnection.
                    if (_timerCancellationSource?.IsCancellationRequested ?? false)
                        return;
                    BluetoothConstants.CurrentBattery = batteryLevel;
                    Notify(batteryLevel);
                }
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(BluetoothBatteryService), "Error during battery timer elapsed " + ex.Message);
                Logger.Singleton.LogSilentException(ex);
            }
            finally
            {
                try
                {
                    // enable invocation again
                    if (_batteryTimer != null)
                        _batteryTimer.Enabled = true;
                }
                catch
                {
                    // object already disposed. nothing to do.
                }
                Lock.Release();
            }
        }

        /// <summary>
        /// Every reading is published, including null; only the toast is gated.
        /// </summary>
        private void Notify(IBluetoothBatteryEvent? batteryLevel)
        {
            Logger.Singleton.Info(nameof(BluetoothBatteryService), $"Notifying battery is now {batteryLevel}");
            _messengerService.Publish(new BluetoothBatteryEventMessage(this, batteryLevel));
            
            // While paused, a critical reading does not set the flag, so the toast appears for the
            // first critical reading after Resume.
            if (batteryLevel != null && batteryLevel.IsCritical && !_lowBatteryAlertSent && !IsPaused)
            {
                _lowBatteryAlertSent = true;
                Logger.Singleton.Warn(nameof(BluetoothBatteryService), "Notifying battery is critically low!");
                _toastService.Show(Localisation.Device_Low_Battery_Dialog_Title, ToastDuration.Short);
            }
        }
        
        /// <summary>
        /// Returns null when the token is cancelled, the attach failed or was detached, no handler
        /// exists, or any exception occurs.
        /// </summary>
        public async Task<IBluetoothBatteryEvent?> GetCurrentBatteryLevelAsync(CancellationToken token)
        {
            try
            {
                if (token.IsCancellationRequested)
                    return null;
                
                var attachTask = _attachCompletionSource.Task;
                // Task.Delay with an infinite timeout completes only when the token is cancelled,
                // making this a cancellable wait for the attach; WhenAny does not throw when the
                // delay is cancelled.
                await Task.WhenAny(attachTask, Task.Delay(Timeout.Infinite, token));
                if (!attachTask.IsCompleted)
                    return null;
                var attachedSuccessfully = await attachTask;
                if (!attachedSuccessfully)
                    return null;

                if (!_attached || token.IsCancellationRequested)
                    return null;
                
                IBluetoothBatteryEvent? batteryLevel = null;
                // Stored so Detach can cancel the read, and linked with the caller's token so
                // either one stops it.
                _fetchCancellationSource = new CancellationTokenSource();
                using (var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_fetchCancellationSource.Token, token))
                {
                    await BluetoothTask.Run(
                        token: combinedTokenSource.Token,
                        callingFunction: nameof(BluetoothBatteryService) + "." + nameof(GetCurrentBatteryLevelAsync),
                        task: async () =>
                        {
                            combinedTokenSource.Token.ThrowIfCancellationRequested();
                            // If the handler was cleared meanwhile, this yields null instead of
                            // throwing.
                            var response = await (_batteryHandler?.ReadAsync(combinedTokenSource.Token) ?? Task.FromResult<IBluetoothBatteryEvent>(null));
                            batteryLevel = response;
                        });
                }

                // batteryLevel stays null unless the read above assigned it.
                return batteryLevel;
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(BluetoothBatteryService), "Error getting current battery level " + e.Message);
                Logger.Singleton.LogSilentException(e);
            }

            return null;
        }
    }
}
