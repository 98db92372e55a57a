/*
 * Runs Bluetooth plugin work one call at a time through a static one-slot semaphore, so no two
 * callers reach the plugin at the same moment. Each Run call checks cancellation, waits for the
 * slot, spaces itself at least 50 ms after the previous call's start, and then runs the task on
 * the main thread. A task that fails with a GATT 133 message is retried, up to seven attempts in
 * all. The outcome goes to the caller's callbacks, and continueWith receives whether the task
 * succeeded.
 */
using System.Diagnostics;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Plugin.BLE.Abstractions.Exceptions;

namespace SolsaVel.Core.Bluetooth;

/// <summary>
/// This class calls out to Bluetooth library tasks and isolates it from concurrent calls.
/// It's main responsibility is to ensure that interactions with the BLE plugin can only happen in a single-threaded way.
/// This prevents the app from encountering GATT 133 errors.
/// </summary>
public class BluetoothTask
{
    /// <summary>
    /// One slot, so only one Run body executes at a time; each successful WaitAsync is paired with
    /// the Release in Run's outer finally.
    /// </summary>
    private static readonly SemaphoreSlim Queue = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Total attempts, not extra ones: a task that fails with 133 every time runs seven times, and
    /// the seventh failure is reported.
    /// </summary>
    private static readonly int Retries = 7; 
    private static readonly int MinProcessTimeMilliseconds = 50;

    private static IMainThreadService _mainThreadService;
    /// <summary>
    /// Resolves the service from the IoC container on first use and caches it for later calls.
    /// </summary>
    private static IMainThreadService MainThreadService
    {
        get
        {
            var service = _mainThreadService;

            if (service == null)
            {
                service = Mvx.IoCProvider.Resolve<IMainThreadService>();
            }

            _mainThreadService = service;

            return service;
        }
    }


    private static IBluetoothKeepAliveService _keepAliveService;
    private static IBluetoothBatteryService _batteryService;
    private static IBluetoothRSSIService _rssiService;
    private static IBluetoothMtuService _mtuService;

    /// <summary>
    /// Measures time from the start of the previous throttled call; it stays null until the first
    /// call gets past the cancellation check.
    /// </summary>
    private static Stopwatch ProcessStopwatch;

    /// <summary>
    /// Suppresses only the Debug-level lock messages; warnings and errors are still logged.
    /// </summary>
    public static bool SupressDiagnostics { get; set; }

    /// <summary>
    /// Each service is resolved only while its field is still null, so a null result is tried again
    /// on the next run. The RSSI and MTU services are resolved only while their feature toggles are
    /// on.
    /// </summary>
    private static void InitilializeIfNeeded()
    {
        if (_keepAliveService == null) _keepAliveService = MvvmCross.Mvx.IoCProvider?.Resolve<IBluetoothKeepAliveService>();
        if (_batteryService == null) _batteryService = MvvmCross.Mvx.IoCProvider?.Resolve<IBluetoothBatteryService>();
        bool monitorRSSI = FeatureToggle.MonitorRSSI;
        if (monitorRSSI && _rssiService == null) _rssiService = MvvmCross.Mvx.IoCProvider?.Resolve<IBluetoothRSSIService>();

        bool checkMtu = FeatureToggle.CheckMTUOnConnection;
        if (checkMtu && _mtuService == null) _mtuService = MvvmCross.Mvx.IoCProvider?.Resolve<IBluetoothMtuService>();
    }

    /// <summary>
    /// No exception escapes this method. Outcomes go to onConnectionFailed (falling back to
    /// onError), onCancelled (falling back to onError) or onError. Once an outcome is final,
    /// continueWith runs with true only when the task finished and the token was still not
    /// cancelled.
    /// </summary>
    public static async Task Run(CancellationToken token, string callingFunction, Func<Task> task, Action<Exception> onError = null, Action<DeviceConnectionException> onConnectionFailed = null, Action<Exception> onCancelled = null, Action<bool> continueWith = null)
    {
        // Simply cancel here if it has been cancelled in the interrim
        if (token.IsCancellationRequested)
        {
            LogDiagnostic(callingFunction, "Lock Ignoring as already cancelled");
            return;
        }

        LogDiagnostic(callingFunction, "Lock Waiting");
        // The wait itself does not observe the token, so cancellation is checked again once the
        // slot is held.
        await Queue.WaitAsync();

        try
        {
            LogDiagnostic(callingFunction, "Lock Running");

            // Fail if it has been cancelled in the meantime
            if (token.IsCancellationRequested)
            {
                LogDiagnostic(callingFunction, "Lock Skipping as now cancelled");
                // This return is inside the try, so the finally still releases the semaphore.
                return;
            }

            ProcessStopwatch?.Stop();

            // We slow down quick calls until we're only running once every 50ms
            if (ProcessStopwatch != null && ProcessStopwatch.ElapsedMilliseconds < MinProcessTimeMilliseconds)
            {
                // Example: if the previous call started 20 ms ago, elapsed is 20 and this call
                // sleeps 30 ms before running.
                var waitTime = MinProcessTimeMilliseconds - ProcessStopwatch.ElapsedMilliseconds;
                Logger.Singleton.Warn(callingFunction, $"Lock Waiting {waitTime}ms as we're running too fast");
                await Task.Delay((int)waitTime);
            }

            if (ProcessStopwatch == null) ProcessStopwatch = Stopwatch.StartNew();

            // Restarted after any delay, so the next call measures from the moment this task
            // begins.
            ProcessStopwatch?.Restart();

            InitilializeIfNeeded();

            var completed = false;
            var succeeded = false;

            for (var i = 0; i < Retries; i++)
            {
                try
                {
                    token.ThrowIfCancellationRequested();

                    await MainThreadService.InvokeOnMainThreadAsync(task);

                    // A cancellation that arrives while the task runs is reported as cancelled,
                    // with succeeded still false, even though the task completed.
                    token.ThrowIfCancellationRequested();

                    succeeded = true;
                    completed = true;
                    break;
                }
                catch (DeviceConnectionException e)
                {
                    var message = e.Message.ToLower();

                    // The retry path leaves completed false, so the finally skips continueWith and
                    // the loop runs the task again. On the last attempt the error is always
                    // reported.
                    if (ContainsGatt133Error(message) && i < Retries - 1)
                    {
                        Logger.Singleton.Error(callingFunction, message);
                        Logger.Singleton.Warn(callingFunction, $"Received Gatt 133 error, retrying attempt {i + 1}...");
                    }
                    else
                    {
                        completed = true;
                        Logger.Singleton.Error(callingFunction, "DeviceConnectionException: " + e.Message);

                        // When onConnectionFailed is given, onError is not called for connection
                        // failures.
                        if (onConnectionFailed != null)
                        {
                            onConnectionFailed?.Invoke(e);
                        }
                        else
                        {
                            onError?.Invoke(e);
                        }

                        break;
                    }
                }
                catch (OperationCanceledException e)
                {
                    LogDiagnostic(callingFunction, "Lock Operation Cancelled");
                    completed = true;

                    if (onCancelled != null)
                    {
                        onCancelled?.Invoke(e);
                    }
                    else
                    {
                        onError?.Invoke(e);
                    }

                    break;
                }
                catch (Exception e)
                {
                    var message = e.Message.ToLower();

                    if (ContainsGatt133Error(message) && i < Retries - 1)
                    {
                        Logger.Singleton.Error(callingFunction, message);
                        Logger.Singleton.Warn(callingFunction, $"Received Gatt 133 error, retrying attempt {i + 1}...");
                        continue;
                    }

                    LogException(e);

                    // completed is set before onError runs. If onError throws, the finally still
                    // calls continueWith(false), and the outer catch logs the exception.
                    completed = true;

                    onError?.Invoke(e);

                    break;
                }
                finally
                {
                    // Runs on every exit from an attempt, but acts only once an outcome is final.
                    // continueWith exceptions are logged so they cannot skip the release.
                    if (completed)
                    {
                        try
                        {
                            continueWith?.Invoke(succeeded);
                        }
                        catch (Exception e)
                        {
                            Logger.Singleton.Error(callingFunction, "Lock Error during Finally/Complete ContinueWith");
                            LogException(e);
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            LogDiagnostic(callingFunction, "Lock Skipping as now cancelled");
        }
        catch (Exception e)
        {
            Logger.Singleton.Error(callingFunction, "Lock Unexpected Error");
            LogException(e);
        }
        finally
        {
            LogDiagnostic(callingFunction, "Lock Done");
            Queue.Release();
        }
    }

    /// <summary>
    /// Matches either the plugin's explicit error-code text or any message mentioning both the GATT
    /// callback and 133. Case is ignored, so callers may pass lowercased text.
    /// </summary>
    private static bool ContainsGatt133Error(string message)
    {
        return message.Contains("returned unexpected error code 133", StringComparison.InvariantCultureIgnoreCase) ||
              ( message.Contains("gattcallback", StringComparison.InvariantCultureIgnoreCase) && message.Contains("133", StringComparison.InvariantCultureIgnoreCase));
    }
    private static void LogException(Exception e)
    {
        Logger.Singleton.LogSilentException(e);
    }

    private static void LogDiagnostic(string tag, string s)
    {
        if (SupressDiagnostics) return;

        Logger.Singleton.Debug(tag, s);
    }
}
