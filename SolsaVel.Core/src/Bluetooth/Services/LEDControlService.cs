/*
 * Drives a device LED through the Bluetooth command characteristic. Attach looks up the command
 * handler on a background task and completes a TaskCompletionSource with the result; Set waits on
 * that result before it sends anything. The two Update overloads map measurement status and timer
 * state to a colour and a flashing flag. Each Set first writes the pending state and then sends
 * it, each step under a static semaphore. A later call can overwrite a pending state before it is
 * sent, so only the newest pending state goes out. Detach cancels any work in progress and
 * completes the attach wait with false.
 */
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using BravaFen;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services;

public class LEDControlService : BaseBluetoothCharacteristicService, ILEDControlService
{
    private CommandCharacteristicHandler? _handler;
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Set awaits this before sending. It is completed only by Attach's continuation or by Detach.
    /// </summary>
    private TaskCompletionSource<bool> _attachCompletionSource = new();
    private bool _attached = false;
    /// <summary>
    /// Last timer state given to Update. Moving pause and second-location statuses use it to pick
    /// their colour.
    /// </summary>
    private MeasurementTimerState _currentState;

    /// <summary>
    /// Static, so the pending-state steps of every instance are serialised through one lock.
    /// </summary>
    private static SemaphoreSlim LockSemaphore = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Pending LED state. It is null when nothing is waiting to be sent.
    /// </summary>
    private LEDState QueuedLEDState { get; set; } = null;

    public LEDControlService(IBluetoothCharacteristicService bluetoothCharacteristicService, IBluetoothConnectionService bluetoothConnectionService) : base(bluetoothCharacteristicService, bluetoothConnectionService)
    {
    }

    protected override void Attach(IDevice? device)
    {
        if (device == null)
            return;

        // Locals capture this attempt's sources, so the lambdas keep working on them even after a
        // later Attach replaces the fields.
        TaskCompletionSource<bool> attachCompletionSource = new();
        _attachCompletionSource = attachCompletionSource;
        CancellationTokenSource cancellationTokenSource = new();
        _cancellationTokenSource = cancellationTokenSource;
        _ = Task.Run(async () =>
        {
            await BluetoothTask.Run(cancellationTokenSource.Token, nameof(LEDControlService) + ".Attach", async () =>
            {
                var token = cancellationTokenSource.Token;
                token.ThrowIfCancellationRequested();
                _handler = (await CharacteristicService.GetBravodexCharacteristic(device, Models.BravodexCharacteristic.Command, token)) as CommandCharacteristicHandler;
            },
            (e) =>
            {
                // A failed lookup leaves no handler, so later sends skip the write.
                _handler = null;
            },
            continueWith:
            (succeeded) =>
            {
                // Only the newest attempt updates _attached, so a stale attempt cannot mark the
                // service attached. Its own waiters are still released.
                if (_attachCompletionSource == attachCompletionSource)
                    _attached = succeeded;
                attachCompletionSource.TrySetResult(succeeded);
            });
        }, _cancellationTokenSource.Token);
    }

    /// <summary>
    /// Completing the attach source with false releases any Set still waiting, and those calls then
    /// return without sending.
    /// </summary>
    protected override void Detach()
    {
        _attached = false;
        _cancellationTokenSource?.Cancel();
        _attachCompletionSource?.TrySetResult(false);
        _handler = null;
    }


    /// <summary>
    /// Statuses not listed here leave the LED unchanged.
    /// </summary>
    public async Task Update(BravodexEventArgs args, CancellationToken token)
    {
        switch (args.Status)
        {
            case StatusFlag.Waiting_for_valid_first_location:
                await Set(CharacteristicLED.RED, token);
                break;
            case StatusFlag.Waiting_to_start_moving:
                await Set(CharacteristicLED.GREEN, token);
                break;
            case StatusFlag.Waiting_to_restart_moving:
                await Set(CharacteristicLED.GREEN, token);
                break;
            case StatusFlag.Waiting_for_valid_pause_location:
            case StatusFlag.Waiting_for_valid_second_location:
                // A stationary device gets steady red. A moving device takes its colour from the
                // last timer state and flashes, so a moving device in the Yellow state shows
                // flashing yellow.
                CharacteristicLED led = CharacteristicLED.RED;
                if (!args.Stationary)
                    led = _currentState switch
                    {
                        MeasurementTimerState.Green => CharacteristicLED.GREEN,
                        MeasurementTimerState.Yellow => CharacteristicLED.YELLOW,
                        MeasurementTimerState.Red or MeasurementTimerState.Dead => CharacteristicLED.RED,
                        _ => CharacteristicLED.RED
                    };
                await Set(led, token, !args.Stationary);
                break;
            case StatusFlag.Error:
            case StatusFlag.Waiting_for_valid_calibration_location:
                await Set(CharacteristicLED.RED, token);
                break;
        }
    }

    /// <summary>
    /// Stores the state for the status-based overload. Only Yellow and Red change the LED at once,
    /// both flashing; Green and Dead are only recorded.
    /// </summary>
    public async Task Update(MeasurementTimerState state, CancellationToken token)
    {
        _currentState = state;
        switch (state)
        {
            case MeasurementTimerState.Yellow:
                await Set(CharacteristicLED.YELLOW, token, true);
                break;
            case MeasurementTimerState.Red:
                await Set(CharacteristicLED.RED, token, true);
                break;
        }
    }

    public async Task Set(CharacteristicLED colour, CancellationToken token, bool flashing = false)
    {
        if (token.IsCancellationRequested || _cancellationTokenSource?.Token.IsCancellationRequested == true)
            return;

        // Waits until the attach attempt finishes, and returns if that attempt failed.
        if (!await _attachCompletionSource.Task)
            return;

        // Checked again because waiting for attach can take long enough for Detach or cancellation
        // to happen.
        if (!_attached || token.IsCancellationRequested || _cancellationTokenSource?.Token.IsCancellationRequested == true)
            return;

        await QueueUpLEDState(colour, token, flashing);
        if (!_attached || token.IsCancellationRequested || _cancellationTokenSource?.Token.IsCancellationRequested == true)
            return;

        await ProcessLEDState(token);
    }

    private async Task QueueUpLEDState(CharacteristicLED colour, CancellationToken token, bool flashing = false)
    {
        await LockSemaphore.WaitAsync();
        try
        {
            // Because && binds tighter than ||, a call is skipped when the same colour and
            // flashing flag are already pending, or when the service is detached or cancelled.
            if (QueuedLEDState?.Color == colour && QueuedLEDState?.Flashing == flashing ||
                !_attached || token.IsCancellationRequested || _cancellationTokenSource?.Token.IsCancellationRequested == true)
                return;

            Logger.Singleton.Info(nameof(LEDControlService) + ".Queue", $"Queuing LED to {colour} {(flashing ? "Flashing" : "")}");
            if (QueuedLEDState != null)
                Logger.Singleton.Warn(nameof(LEDControlService) + ".Queue", $"Overwriting queued LED state of {QueuedLEDState?.Color} {(QueuedLEDState?.Flashing ?? false ? "Flashing" : "")}");
            QueuedLEDState = new() { Color = colour, Flashing = flashing };

        }
        catch (OperationCanceledException)
        {
            Logger.Singleton.Warn(nameof(LEDControlService), "Set LED state cancelled");
        }
        catch (Exception e)
        {
            Logger.Singleton.Error(nameof(LEDControlService), "Failed setting LED state " + e.Message);
            Logger.Singleton.LogSilentException(e);
        }
        finally
        {
            LockSemaphore.Release();
        }
    }

    /// <summary>
    /// Sends whatever state is pending when the lock is taken, which may belong to a later call. If
    /// call A queues red and call B overwrites it with green, A's send writes green and B then
    /// finds nothing pending.
    /// </summary>
    private async Task ProcessLEDState(CancellationToken token)
    {
        await LockSemaphore.WaitAsync();
        try
        {
            if (QueuedLEDState == null || !_attached || token.IsCancellationRequested || _cancellationTokenSource?.Token.IsCancellationRequested == true)
                return;

            await BluetoothTask.Run(token, nameof(LEDControlService) + ".ProcessLEDState", async () =>
            {
                token.ThrowIfCancellationRequested();
                _cancellationTokenSource?.Token.ThrowIfCancellationRequested();

                if (_handler == null || QueuedLEDState == null)
                    return;


                Logger.Singleton.Info(nameof(LEDControlService) + ".ProcessLEDState", $"Setting LED to {QueuedLEDState?.Color} {(QueuedLEDState?.Flashing ?? false ? "Flashing" : "")}");
                await (_handler?.SendLED(QueuedLEDState?.Color ?? CharacteristicLED.RED, QueuedLEDState?.Flashing ?? false, token) ?? Task.CompletedTask);
            },
            continueWith: (_) => QueuedLEDState = null);
        }
        catch (OperationCanceledException)
        {
            Logger.Singleton.Warn(nameof(LEDControlService), "Set LED cancelled");
        }
        catch (Exception e)
        {
            Logger.Singleton.Error(nameof(LEDControlService), "Failed setting LED " + e.Message);
            Logger.Singleton.LogSilentException(e);
        }
        finally
        {
            // Clears the pending state whether the send succeeded, failed or was cancelled, so a
            // failed state is dropped and not retried.
            QueuedLEDState = null;
            LockSemaphore.Release();
        }


    }

    /// <summary>
    /// Pairs a colour with its flashing flag so that both are queued and compared together.
    /// </summary>
    private class LEDState
    {
        public CharacteristicLED Color { get; set; }

        public bool Flashing { get; set; }
    }
}
