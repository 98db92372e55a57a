/*
 * Keeps a current signal-strength reading for the attached BLE device when the MonitorRSSI toggle
 * is on. Attach records the device and its cached Rssi, then starts a repeating 7-second timer
 * whose handler refreshes the reading through GetCurrentRSSI. Every timer change and every tick
 * runs under one static semaphore, so start, stop, pause and tick never interleave. Pause and
 * Resume set a flag and apply it to the timer asynchronously. Detach cancels pending work and
 * resets the reading to 0.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.Settings;
using Plugin.BLE.Abstractions.Contracts;
using System.Timers;
using Timer = System.Timers.Timer;

namespace SolsaVel.Core.Bluetooth.Services;

public class BluetoothRSSIService : BaseBluetoothCharacteristicService, IBluetoothRSSIService
{
	private const int RSSITimerDuration = 7 * 1000;
	
	/// <summary>
	/// Static, so this one lock serializes timer work across all instances of the service; every
	/// holder releases it in a finally block.
	/// </summary>
	private static SemaphoreSlim Lock = new SemaphoreSlim(1, 1);

	private CancellationTokenSource _connectCancellationSource;
	private CancellationTokenSource _timerCancellationSource;
	private CancellationTokenSource _fetchCancellationSource;

	/// <summary>
	/// Starts unresolved, and GetCurrentRSSI awaits it, so a call made before any attach waits
	/// until Attach or Detach resolves it.
	/// </summary>
	private TaskCompletionSource<bool> _attachCompletionSource = new TaskCompletionSource<bool>();
	private Timer _timer;

	private IDevice _device;
	private int _currentRSSI;
	private bool IsPaused { get; set; }
	private bool _attached = false;
	public int CurrentRSSI 
	{
		get => _currentRSSI;
		set
		{
			// Skipping equal values means only changes are logged.
			if(_currentRSSI == value) return;

			_currentRSSI = value;
			Logger.Singleton.Info(nameof(BluetoothRSSIService), $"Current RSSI: {value}");
		}
	}

	public BluetoothRSSIService (IBluetoothCharacteristicService bluetoothCharacteristicService, IBluetoothConnectionService bluetoothConnectionService):
		base(bluetoothCharacteristicService, bluetoothConnectionService)
	{
	}

	protected override void Attach(IDevice device)
	{
		if(device == null || !FeatureToggle.MonitorRSSI) return;

		var attachCompletionSource = new TaskCompletionSource<bool>();
		_attachCompletionSource = attachCompletionSource;
		var connectCancellationSource = new CancellationTokenSource();
		_connectCancellationSource = connectCancellationSource;

		Task.Run(async () => 
		{
			await BluetoothTask.Run(connectCancellationSource.Token, nameof(BluetoothRSSIService) + "." + nameof(Attach), () =>
			{
				var token = connectCancellationSource.Token;
				token.ThrowIfCancellationRequested();
				_device = device;

				CurrentRSSI = _device.Rssi;
				StartTimer();
				return Task.CompletedTask;
			},

			onError: (Exception e) =>
			{
				StopTimer();
				_device = null;
			},

			continueWith: (bool succeeded) =>
			{
				// Only the latest attach may set _attached; once a newer attach has replaced the
				// completion field, a stale attach's outcome is ignored.
				if (_attachCompletionSource == attachCompletionSource)
					_attached = succeeded;
				attachCompletionSource.TrySetResult(succeeded);
			});
		}, _connectCancellationSource.Token);
	}

	protected override void Detach()
	{
		// The flag is cleared first, so a GetCurrentRSSI resuming after its await sees it and
		// returns 0; then every token is cancelled and any waiter is released with false.
		_attached = false;
		_connectCancellationSource?.Cancel();
		_timerCancellationSource?.Cancel();
		_fetchCancellationSource?.Cancel();
		_attachCompletionSource?.TrySetResult(false);
		StopTimer();
		_device = null;
		CurrentRSSI = 0;
	}

	public void Pause()
	{
		Logger.Singleton.Trace(nameof(BluetoothRSSIService), $"Pausing RSSI Timer (IsNull={_timer == null}, IsAttached={_attached}, IsActive={_timer?.Enabled ?? false})");
		IsPaused = true;

		// Fire-and-forget, so the timer may still tick before the flag reaches it; the tick
		// handler checks IsPaused as well.
		_ = Task.Run(SetTimerPauseState);
	}

	public void Resume()
	{
		if(!FeatureToggle.MonitorRSSI)
		{
			Logger.Singleton.Trace(nameof(BluetoothRSSIService), "Attempt to Resume RSSI Timer but RSSI monitoring is disabled");
			return;
		}

		Logger.Singleton.Trace(nameof(BluetoothRSSIService), $"Resuming RSSI Timer (IsNull={_timer == null}, IsAttached={_attached}, IsActive={_timer?.Enabled ?? false})");
		IsPaused = false;
		
		_ = Task.Run(SetTimerPauseState);
	}

	private async Task SetTimerPauseState()
	{
		await Lock.WaitAsync();

		try
		{
			if(_timer != null)
			{
				_timer.Enabled = !IsPaused;
				Logger.Singleton.Info(nameof(BluetoothRSSIService), $"RSSI Timer Enabled: {_timer.Enabled}");
			}
		}
		catch (Exception ex)
		{
			Logger.Singleton.Error(nameof(BluetoothRSSIService), "Error " + (IsPaused ? "pausing" : "resuming") + " RSSI timer " + ex.Message);
			Logger.Singleton.LogSilentException(ex);
		}

		finally
		{
			Lock.Release();
		}
	}

	private void StartTimer()
	{
		if(!FeatureToggle.MonitorRSSI)
		{
			Logger.Singleton.Trace(nameof(BluetoothRSSIService), "Attempt to Start RSSI Timer but RSSI monitoring is disabled");
			return;
		}

		_ = Task.Run(async () => 
		{
			await Lock.WaitAsync();

			try
			{
				if(_timer != null)
				{
					Logger.Singleton.Warn(nameof(BluetoothRSSIService), $"Starting RSSI Monitor when one is already running.");
					// Replacing the timer instead of adding one keeps a single tick source.
					StopAndCleanupTimer();
				}

				_timer = new Timer(RSSITimerDuration);
				_timer.Elapsed += OnTimerElapsed;
				_timer.AutoReset = true;
				_timer.Start();
				// Applying the pause flag right after Start means that a service paused before
				// attach ends up with a stopped timer.
				_timer.Enabled = !IsPaused;
				
				Logger.Singleton.Info(nameof(BluetoothRSSIService), $"Started RSSI Monitor.");
			}

			catch (Exception ex)
			{
				Logger.Singleton.Error(nameof(BluetoothRSSIService), "Error starting RSSI timer " + ex.Message);
				Logger.Singleton.LogSilentException(ex);
			}

			finally
			{
				Lock.Release();
			}
		});
	}

	private void StopTimer()
	{
		_ = Task.Run(async () => 
		{
			await Lock.WaitAsync();

			try
			{
				StopAndCleanupTimer();
				Logger.Singleton.Info(nameof(BluetoothRSSIService), $"Stopped RSSI Monitor.");
			}

			catch (Exception ex)
			{
				Logger.Singleton.Error(nameof(BluetoothRSSIService), "Error Stopping RSSI timer " + ex.Message);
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
		if(_timer != null)
		{
			_timer.Elapsed -= OnTimerElapsed;
			_timer.Stop();
			_timer.Dispose();
			_timer = null;
		}
	}

	private async void OnTimerElapsed(object sender, ElapsedEventArgs e)
	{
		// Cheap check before taking the lock; it is repeated inside because Detach may clear the
		// device while this handler waits.
		if(_device == null) return;

		await Lock.WaitAsync();

		try
		{
			if(_device == null) return;
			if(_timer == null) return;

			if(_timer.Enabled && !IsPaused)
			{
				// Disabled while the RSSI call runs, so no further ticks fire during it; the
				// finally block turns the timer back on afterwards.
				_timer.Enabled = false;
				_timerCancellationSource = new CancellationTokenSource();
				// A fresh token for each tick lets Detach cancel this fetch through
				// _timerCancellationSource.
				CurrentRSSI = await GetCurrentRSSI(_timerCancellationSource.Token);
			}
		}
		catch (Exception ex)
		{
			Logger.Singleton.Error(nameof(BluetoothRSSIService), "Error during battery timer elapsed " + ex.Message);
			Logger.Singleton.LogSilentException(ex);
		}
		finally
		{	
			try
			{
				// Errors here are swallowed so that the lock is still released.
				if(_timer != null) _timer.Enabled = true;
			}
			catch { }

			Lock.Release();
		}
	}

	public async Task<int> GetCurrentRSSI(CancellationToken token)
	{
        // Returns 0 for disabled monitoring and for every failure or cancellation, so callers
        // can't tell these cases apart.
        if(!FeatureToggle.MonitorRSSI) return 0;

		int rssi = 0;
		try
		{
			if(token.IsCancellationRequested) return rssi;

			// Async barrier until we have attached to the right device
			bool attachSuccessful = await _attachCompletionSource.Task;

			// Really, really frequently this request to update the rssi fires after the device is gone. Noticing barrier above
			// isn't sufficient to keep us from asking about a device that has gone away.
			if (!attachSuccessful)
				return rssi; 

			if(!_attached || token.IsCancellationRequested || _device == null) return rssi;

			_fetchCancellationSource = new CancellationTokenSource();
			// The linked token cancels on either Detach, through _fetchCancellationSource, or the
			// caller's token.
			using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_fetchCancellationSource.Token, token);

			await BluetoothTask.Run(combinedTokenSource.Token, nameof(BluetoothRSSIService) + "." + nameof(GetCurrentRSSI), async () =>
			{
				combinedTokenSource.Token.ThrowIfCancellationRequested();
				// _device is re-read null-conditionally because Detach may clear it mid-call; a
				// false update leaves rssi at 0.
				if(await (_device?.UpdateRssiAsync() ?? Task.FromResult(false)))
				{
					rssi = _device?.Rssi ?? 0;
				}
			});
		}

		catch (Exception ex)
		{
			Logger.Singleton.Error(nameof(BluetoothRSSIService), "Error getting current RSSI level " + ex.Message);
			Logger.Singleton.LogSilentException(ex);
		}

		return rssi;
	}
}
