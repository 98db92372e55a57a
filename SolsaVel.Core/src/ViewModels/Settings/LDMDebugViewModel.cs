/*
 * Runs a Bluetooth laser-module debug screen. When the view appears it starts a connection and
 * waits for the LDM service to report readiness, then offers one-shot, continuous, laser on/off
 * and shut-down commands, appending each event to DeviceLog. Service events are subscribed on
 * appearance and unsubscribed on disappearance. All commands share one CancellationTokenSource, so
 * starting any command cancels the operation still running from the previous one. Leaving the view
 * cancels pending work, sends shut-down and then cancels the Bluetooth service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.Bluetooth.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Settings;

public class LDMDebugViewModel : BaseViewModel
{
	private readonly IBluetoothService _bluetoothService;
	private readonly IToastService _toastService;
	private readonly IBluetoothLDMService _ldmService;

	/// <summary>
	/// Replaced by every command, so only the most recently started operation holds a live token.
	/// ViewDisappearing cancels it as well.
	/// </summary>
	private CancellationTokenSource _cancellationTokenSource;

	private string _deviceLog;
	private string _title;
	private bool _isBusy;
	private bool _isConnected;

	public string DeviceLog
	{
		get => _deviceLog;
		set => SetProperty(ref _deviceLog, value);
	}

	public string Title
	{
		get => _title;
		set => SetProperty(ref _title, value);
	}

	public bool IsBusy
	{
		get => _isBusy;
		set
		{
			// Every command's CanExecute reads both IsConnected and IsBusy, so both setters
			// re-raise CanExecuteChanged on all five commands.
			SetProperty(ref _isBusy, value);
			LDMOneshot?.RaiseCanExecuteChanged();
			LDMContinuous?.RaiseCanExecuteChanged();
			LDMLaserOn?.RaiseCanExecuteChanged();
			LDMLaserOff?.RaiseCanExecuteChanged();
			LDMShutDown?.RaiseCanExecuteChanged();
		}
	}

	public bool IsConnected
	{
		get => _isConnected;
		set
		{
			SetProperty(ref _isConnected, value);
			LDMOneshot?.RaiseCanExecuteChanged();
			LDMContinuous?.RaiseCanExecuteChanged();
			LDMLaserOn?.RaiseCanExecuteChanged();
			LDMLaserOff?.RaiseCanExecuteChanged();
			LDMShutDown?.RaiseCanExecuteChanged();
		}
	}

	private IMvxAsyncCommand _ldmOneshotCommand;

	/// <summary>
	/// Enabled only after OnLDMReady reports true and while no busy operation is pending.
	/// </summary>
	public IMvxAsyncCommand LDMOneshot => _ldmOneshotCommand ??= new MvxAsyncCommand(OnOneshotCommand, () => IsConnected && !IsBusy);

	private IMvxAsyncCommand _ldmContinuousCommand;

	public IMvxAsyncCommand LDMContinuous => _ldmContinuousCommand ??= new MvxAsyncCommand(OnContinuousCommand, () => IsConnected && !IsBusy);

	private IMvxAsyncCommand _ldmLaserOnCommand;

	public IMvxAsyncCommand LDMLaserOn => _ldmLaserOnCommand ??= new MvxAsyncCommand(OnLaserOnCommand, () => IsConnected && !IsBusy);

	private IMvxAsyncCommand _ldmLaserOffCommand;

	public IMvxAsyncCommand LDMLaserOff => _ldmLaserOffCommand ??= new MvxAsyncCommand(OnLaserOffCommand, () => IsConnected && !IsBusy);

	private IMvxAsyncCommand _ldmShutDownCommand;

	public IMvxAsyncCommand LDMShutDown => _ldmShutDownCommand ??= new MvxAsyncCommand(OnShutDownCommand, () => IsConnected && !IsBusy);

	public LDMDebugViewModel(IBluetoothService bluetoothService, IBluetoothLDMService ldmService, IToastService toastService, IMvxNavigationService navigationService)
		: base(navigationService)
	{
		_bluetoothService = bluetoothService;
		_ldmService = ldmService;
		_toastService = toastService;
	}

	public override Task Initialize()
	{
		Title = "LDM Debug Viewer";
		return base.Initialize();
	}

	public override void ViewAppeared()
	{
		base.ViewAppeared();
		// Keeps the commands disabled until OnLDMReady or OnBluetoothError clears the flag.
		IsBusy = true;
		HookupEventHandlers();
		DeviceLog += "Connecting...\n\n";
		// Connect is not awaited. Its outcome reaches this class only through the OnConnected,
		// OnError and OnLDMReady events.
		Task.Run(() => _bluetoothService.Connect());
	}

	public override void ViewDisappearing()
	{
		base.ViewDisappearing();
		RemoveEventHandlers();
		if (_cancellationTokenSource?.IsCancellationRequested == false)
			_cancellationTokenSource?.Cancel();
		// Handlers are already removed at this point, so any data or error raised by the shut-down
		// is not logged. OnShutDownCommand also creates a fresh token source, which is what the
		// shut-down runs under.
		Task.Run(async () => {
			await OnShutDownCommand();
			return _bluetoothService.Cancel();
		});
	}

	private void HookupEventHandlers()
	{
		// Unsubscribing first keeps a repeated ViewAppeared from attaching every handler twice,
		// which would duplicate log lines.
		RemoveEventHandlers();
		_bluetoothService.OnConnected += OnBluetoothConnected;
		_bluetoothService.OnError += OnBluetoothError;
		_ldmService.OnLDMData += OnLDMData;
		_ldmService.OnLDMReady += OnLDMReady;
	}

	private void RemoveEventHandlers()
	{
		_bluetoothService.OnConnected -= OnBluetoothConnected;
		_bluetoothService.OnError -= OnBluetoothError;
		_ldmService.OnLDMData -= OnLDMData;
		_ldmService.OnLDMReady -= OnLDMReady;
	}

	private void OnBluetoothError(object sender, BLEFailEventArgs e)
	{
		// An error clears both flags, so all commands stay disabled until a later ready event sets
		// IsConnected again.
		IsBusy = false;
		IsConnected = false;
		DeviceLog += $"BLE ERROR: {e.Reason}\n\n";
		_toastService.Show($"Error - {e.Reason}", ToastDuration.Short);
	}

	private void OnBluetoothConnected(object sender, EventArgs e)
	{
		DeviceLog += "Connected\n\n";
		_toastService.Show("Connected");
	}

	private void OnLDMReady(object sender, bool isLDM)
	{
		IsBusy = false;
		// When the device lacks LDM support, IsConnected stays false and the commands remain
		// disabled. The dialog is shown on the thread pool and not awaited.
		IsConnected = isLDM;
		if (isLDM)
		{
			DeviceLog += "LDM Device Connected and Ready\n\n";
			_toastService.Show("LDM Ready");
		}
		else
		{
			DeviceLog += "No LDM Characteristic support found.\n\n";
			Task.Run(() => DialogService.ShowOkAsync("No LDM", "The connected device does not appear to support LDM commands"));
		}
	}

	private void OnLDMData(object sender, LDMDataEventArgs e)
	{
		// Busy commands (one-shot and continuous) are re-enabled only here, when a data event
		// arrives, not when their task completes.
		IsBusy = false;
		DeviceLog += $"---- Device Log ----\n{e}\n---- End ----\n\n";
	}

	private async Task OnOneshotCommand()
	{
		IsBusy = true;
		_cancellationTokenSource?.Cancel();
		_cancellationTokenSource = new CancellationTokenSource();
		// The returned data is only logged. DeviceLog is updated through the OnLDMData event
		// instead.
		var data = await _ldmService.OneShotAndWait(_cancellationTokenSource.Token);

		Logger.Singleton.Info(nameof(LDMDebugViewModel), $"LDM Data received\n{data}");
	}

	private Task OnContinuousCommand()
	{
		IsBusy = true;
		_cancellationTokenSource?.Cancel();
		_cancellationTokenSource = new CancellationTokenSource();
		return _ldmService.StartContinuous(_cancellationTokenSource.Token);
	}

	/// <summary>
	/// Laser on, laser off and shut-down leave IsBusy untouched, so the buttons stay enabled while
	/// they run. Each one cancels a running continuous or one-shot request through the shared
	/// token.
	/// </summary>
	private Task OnLaserOnCommand()
	{
		_cancellationTokenSource?.Cancel();
		_cancellationTokenSource = new CancellationTokenSource();
		return _ldmService.TurnOnLaser(_cancellationTokenSource.Token);
	}

	private Task OnLaserOffCommand()
	{
		_cancellationTokenSource?.Cancel();
		_cancellationTokenSource = new CancellationTokenSource();
		return _ldmService.TurnOffLaser(_cancellationTokenSource.Token);
	}

	private Task OnShutDownCommand()
	{
		_cancellationTokenSource?.Cancel();
		_cancellationTokenSource = new CancellationTokenSource();
		return _ldmService.ShutDownLaser(_cancellationTokenSource.Token);
	}
}
