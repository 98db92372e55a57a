/*
 * Sends a keepalive command to a connected device every 5 seconds through its command
 * characteristic handler. Attach looks up the handler in the background and then calls Start, and
 * Detach stops the timer and cancels the work. Start, Stop and SendKeepalive each take the static
 * Lock, so timer creation, teardown and sends run one at a time across all instances. Each send
 * turns the timer off while it runs and turns it back on afterwards unless IsPaused is set. Pause
 * and Resume only change the flag and the timer, so a pause holds through a later Start or send.
 */
using MvvmCross.Base;
using Plugin.BLE.Abstractions.Contracts;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Models;

namespace SolsaVel.Core.Bluetooth.Services;
public class BluetoothKeepAliveService : BaseBluetoothCharacteristicService, IBluetoothKeepAliveService
{
    // The Keep alive is somewhat continuous and happens every 5 seconds
    private const int KeepAliveDurationMS = 5000;

    /// <summary>
    /// One holder at a time, shared by every instance because it is static. SemaphoreSlim is not
    /// reentrant, so code holding it must not call SendKeepalive.
    /// </summary>
    private static SemaphoreSlim Lock = new SemaphoreSlim(1, 1);

    private CommandCharacteristicHandler _commandHandler;
    private System.Timers.Timer _keepAliveTimer;
    private CancellationTokenSource _cancellationTokenSource;

    public event EventHandler<DateTime> OnKeepAliveSent;
    private bool IsPaused { get; set; } = false;

    public BluetoothKeepAliveService(
        IBluetoothCharacteristicService bluetoothCharacteristicService,
        IBluetoothConnectionService bluetoothConnectionService) : base(bluetoothCharacteristicService, bluetoothConnectionService)
    {
    }

    protected override void Attach(IDevice device)
    {
        if (device is null) return;

        var cancellationTokenSource = new CancellationTokenSource();
        _cancellationTokenSource = cancellationTokenSource;
        // The lookup runs in the background, so Attach returns before the handler is known.
        Task.Run(async () =>
        {
            // Command Handler we are using to talk to the device (has a GATT characteristic to talk to)
            await BluetoothTask.Run(cancellationTokenSource.Token, "BluetoothKeepAliveService.Attach", async () =>
            {
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // The handler is stored before Start runs, because Start throws and logs if it is
                // still null.
                _commandHandler = await CharacteristicService.GetBravodexCharacteristic(device, BravodexCharacteristic.Command, cancellationTokenSource.Token) as CommandCharacteristicHandler;

                // Bit hacky, but part of the API specification. We need to make sure we don't continue with the Keepalive if we are cancelled (Disconnected).
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                Start();
            }, e => 
            {
                // The second callback, which receives e, stops the keepalive and drops the handler
                // so later sends return early.
                Stop();
                _commandHandler = null;
            });
        }, _cancellationTokenSource.Token);
    }

    protected override void Detach()
    {
        // Stop only queues its work, so the token is cancelled and the handler cleared before the
        // timer is disposed. A send in that window sees the null handler and returns.
        Stop();
        // This cancels whichever source is stored now, which after any send is the one
        // SendKeepalive created.
        _cancellationTokenSource?.Cancel();
        _commandHandler = null;
    }

    public void Pause()
    {
        Logger.Singleton.Trace("BluetoothKeepAliveService", $"Pausing (IsNull={_keepAliveTimer == null}, IsActive={_keepAliveTimer?.Enabled ?? false})");
        // The flag is set even with no timer, so a later Start creates the timer disabled and
        // skips the first send.
        IsPaused = true;

        if (_keepAliveTimer != null)
            _keepAliveTimer.Enabled = false;
    }

    public void Resume()
    {
        Logger.Singleton.Trace("BluetoothKeepAliveService", $"Resuming (IsNull={_keepAliveTimer == null}, IsActive={_keepAliveTimer?.Enabled ?? false})");
        IsPaused = false;

        if (_keepAliveTimer != null)
            _keepAliveTimer.Enabled = true;
    }

    private void Start()
    {
        Task.Run(async () =>
        {
            await Lock.WaitAsync();
            try
            {
                Logger.Singleton.Info("BluetoothKeepAliveService", "Starting Keepalive");

                if (_commandHandler == null)
                {
                    Logger.Singleton.Error("BluetoothKeepAliveService", "Cancelling KeepAlive start as commandHandler is null (Disconnected already?).");
                    // The exception is caught below, but the finally block still runs. Its first
                    // send then returns early because the handler is null.
                    throw new Exception("Command Handler is null when trying to start KeepAlive Service");
                }

                if (_keepAliveTimer != null)
                {
                    Logger.Singleton.Warn("BluetoothKeepAliveService", "Starting Keepalive when one is already running (Stopping and Restarting).");
                    StopAndCleanupTimer();
                }

                _keepAliveTimer = new System.Timers.Timer(KeepAliveDurationMS);
                _keepAliveTimer.Elapsed += OnKeepAliveElapsed;
                _keepAliveTimer.AutoReset = true;
                _keepAliveTimer.Start();

                Logger.Singleton.Info("BluetoothKeepAliveService", "Started KeepAlive.");
                // Start() has already enabled the timer, and this line turns it off again when
                // paused.
                _keepAliveTimer.Enabled = IsPaused == false;
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error("BluetoothKeepAliveService", "Error when Starting keepalive " + ex.Message);
                Logger.Singleton.LogSilentException(ex);
            }
            finally
            {
                // The lock is released before the first send, because SendKeepalive takes the lock
                // itself and would wait forever otherwise.
                Lock.Release();

                if (IsPaused == false)
                {
                    Logger.Singleton.Info("BluetoothKeepAliveService", "Sending First KeepAlive.");
                    // Send a KeepAlive right away so we are not wait 5 seconds for the first.
                    await SendKeepalive();
                }
                else
                {
                    Logger.Singleton.Info("BluetoothKeepAliveService", "KeepAlive started but in Paused state, so no KeepAlive being sent yet.");
                }
            }
        });
    }

    private void Stop()
    {
        Task.Run(async () =>
        {
            await Lock.WaitAsync();

            Logger.Singleton.Info("BluetoothKeepAliveService", "Stopping Keepalive");
            try
            {
                // Running under the lock orders teardown after any send in progress, so the timer
                // is not disposed mid-send.
                StopAndCleanupTimer();

                Logger.Singleton.Info("BluetoothKeepAliveService", "Stopped KeepAlive.");
            }

            catch (Exception ex)
            {
                Logger.Singleton.Error("BluetoothKeepAliveService", "Error when Stopping keepalive " + ex.Message);
                Logger.Singleton.LogSilentException(ex);
            }
            finally
            {
                Lock.Release();
            }
        });
    }

    private void StopAndCleanupTimer()
    {
        if (_keepAliveTimer != null)
        {
            _keepAliveTimer.Elapsed -= OnKeepAliveElapsed;
            _keepAliveTimer.Stop();
            _keepAliveTimer.Dispose();
            _keepAliveTimer = null;
        }
    }

    /// <summary>
    /// The timer raises this on a thread-pool thread as async void, so SendKeepalive catches its
    /// own exceptions.
    /// </summary>
    private async void OnKeepAliveElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        await SendKeepalive(sender);
    }

    private async Task SendKeepalive(object sender = null)
    {
        await Lock.WaitAsync();

        try
        {
            if (_commandHandler == null)
                return;

            // If we are being cancelled, return.
            if (_keepAliveTimer == null)
                return;

            // Disabling the timer while the device call is awaited stops ticks from queueing up
            // behind the lock.
            _keepAliveTimer.Enabled = false;

            // A fresh source per send replaces the one Attach made, so Detach cancels the current
            // send.
            _cancellationTokenSource = new CancellationTokenSource();

            await BluetoothTask.Run(_cancellationTokenSource.Token, "BluetoothKeepAliveService.OnKeepAliveElapsed", async () =>
            {
                // Bit hacky, but part of the API specification. We need to make sure we don't continue with the Keepalive if we are cancelled (Disconnected).
                _cancellationTokenSource?.Token.ThrowIfCancellationRequested();

                // The time is taken before the await, so subscribers get the moment the command
                // was issued, not the moment it finished.
                DateTime sent = DateTime.Now;
                // If the handler is cleared mid-send, the fallback CANCEL_CODE fails the success
                // check and no event is raised.
                int ret = await (_commandHandler?.SendKeepAlive(_cancellationTokenSource?.Token ?? CancellationToken.None) ?? Task.FromResult(BaseCharacteristicHandler.CANCEL_CODE));

                // For timer ticks the sender is the timer. For the first send from Start it is
                // null.
                if (ret == BaseCharacteristicHandler.SUCCESS_CODE)
                    OnKeepAliveSent?.Invoke(sender, sent);
            });

        }
        catch (Exception e)
        {
            Logger.Singleton.Error("BluetoothKeepAliveService", "Error when Sending keepalive " + e.Message);
            Logger.Singleton.LogSilentException(e);
        }
        finally
        {
            // Restart the timer
            RestartKeepalive();
            Lock.Release();
        }
    }

    /// <summary>
    /// This runs only while SendKeepalive holds the lock. It leaves the timer off when paused or
    /// already torn down.
    /// </summary>
    private void RestartKeepalive()
    {
        try
        {
            // As we paused, lets check we aren't in paused state before trying to enable it.
            if (_keepAliveTimer != null && IsPaused == false)
                _keepAliveTimer.Enabled = true;
        }
        catch
        {

        }
    }
}
