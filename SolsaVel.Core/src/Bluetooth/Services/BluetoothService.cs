using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.BravodexDevice;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace SolsaVel.Core.Bluetooth.Services;

/// <summary>
/// Connects to the measuring device: checks permission and the Bluetooth radio, picks the module,
/// scans for it and connects. Outcomes, and a connection lost later, arrive through OnConnected
/// and OnError.
/// </summary>
public class BluetoothService : IBluetoothService
{
	private readonly IBluetoothStateService _stateService;
	private readonly IBluetoothScanService _scanService;
	private readonly IBluetoothConnectionService _connectionService;
	private readonly IPermissionsService _permissionsService;
	private readonly ICalnoFen _deviceController;
	private CancellationTokenSource _connectCancellation;
	/// <summary>
	/// Set when a connect failed because Bluetooth was off and asked to retry once it is on.
	/// </summary>
	private BLEConnectionSettings _retrySettings;

	public event EventHandler OnConnected;
	public event EventHandler<BLEFailEventArgs> OnError;

	public IDevice Device => _connectionService.CurrentDevice;
	public BravodexModule Module { get; private set; }
	public bool WillInstantlyConnect => Device != null;

	public BluetoothService(IBluetoothStateService stateService, IBluetoothScanService scanService, IBluetoothConnectionService connectionService, IPermissionsService permissionsService, ICalnoFen deviceController)
	{
		_stateService = stateService;
		_scanService = scanService;
		_connectionService = connectionService;
		_permissionsService = permissionsService;
		_deviceController = deviceController;

		_stateService.BluetoothStateChanged += OnBluetoothStateChanged;
		_connectionService.DeviceConnectionLost += (_, e) => Fail(new BLEFailEventArgs(BLEFail.ConnectionLost, null, e.Device?.Name));
		_connectionService.DeviceDisconnected += (_, e) => Fail(new BLEFailEventArgs(BLEFail.Disconnected, null, e.Device?.Name));
	}

	/// <summary>
	/// The prompt to switch to turning on by rotation is due when the last device turned on by
	/// double tap and the user has not put the prompt off past now.
	/// </summary>
	public Task<bool> ShouldPromptTurnOnMethodDialog() => Task.FromResult(
		AppDeviceSettings.LastConnectedTurnOnMethod == TurnOnMethod.DoubleTap && DateTime.Now >= AppDeviceSettings.TurnOnMethodPromptDeferralDate);

	public async Task Connect(BLEConnectionSettings settings = null)
	{
		settings ??= new BLEConnectionSettings();
		_connectCancellation?.Cancel();
		var cancellation = _connectCancellation = new CancellationTokenSource();
		_retrySettings = null;
		_connectionService.CancelPassiveDisconnect();

		if (!await _permissionsService.CheckAndRequestBluetoothPermission())
		{
			Fail(BLEFailEventArgs.WithReason(BLEFail.PermissionDenied));
			return;
		}

		if (!_stateService.IsOn)
		{
			if (settings.RetryOnBLEStateChange)
				_retrySettings = settings;
			Fail(BLEFailEventArgs.WithReason(BLEFail.NoBluetooth));
			return;
		}

		// A device given directly is connected as it is; otherwise the module is looked for.
		IDevice device = settings.NativeDevice;
		var module = settings.Device ?? (device == null ? _deviceController.CurrentModule() : null);
		if (device == null && module == null)
		{
			Fail(BLEFailEventArgs.WithReason(BLEFail.NoModule));
			return;
		}
		Module = module;

		if (Device != null && (device != null ? device.Id == Device.Id : IsModule(Device, module)))
		{
			OnConnected?.Invoke(this, EventArgs.Empty);
			return;
		}
		if (Device != null)
			await _connectionService.Disconnect();

		device ??= await ScanForAsync(module, settings, cancellation.Token);
		if (cancellation.IsCancellationRequested)
			return;
		if (device == null)
		{
			Fail(new BLEFailEventArgs(BLEFail.ScanTimeout, null, module.Name));
			return;
		}

		using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation.Token);
		timeout.CancelAfter(TimeSpan.FromSeconds(settings.ConnectionTimeoutSeconds));
		var name = device.Name;
		BLEFailEventArgs failure = null;
		var connected = false;
		await _connectionService.ConnectAsync(device,
			onConnectionFailed: e => failure = new BLEFailEventArgs(BLEFail.ConnectionFailed, e, name),
			onCancelled: e => failure = new BLEFailEventArgs(cancellation.IsCancellationRequested ? BLEFail.ConnectionCancelled : BLEFail.Timeout, e, name),
			onError: e => failure = new BLEFailEventArgs(BLEFail.ConnectionFailed, e, name),
			continueWith: succeeded => connected = succeeded,
			cancellationToken: timeout.Token);

		if (connected)
			OnConnected?.Invoke(this, EventArgs.Empty);
		else
			Fail(failure ?? new BLEFailEventArgs(timeout.IsCancellationRequested ? BLEFail.ConnectionCancelled : BLEFail.ConnectionFailed, null, name));
	}

	public async Task Cancel(BLEDisconnectionSettings settings = null)
	{
		settings ??= new BLEDisconnectionSettings();
		_retrySettings = null;
		_connectCancellation?.Cancel();
		await _scanService.StopScanningAsync();

		if (settings.DisconnectImmediately)
			await _connectionService.Disconnect();
		else
			_connectionService.DisconnectPassively(settings.PassiveDisconnectDuration);
	}

	/// <summary>
	/// Returns the first advertising device that is the module, or null once the scan times out or
	/// the connect is cancelled. Without RestartScan a device already discovered is used at once.
	/// </summary>
	private async Task<IDevice> ScanForAsync(BravodexModule module, BLEConnectionSettings settings, CancellationToken token)
	{
		if (!settings.RestartScan && _scanService.DiscoveredDevices?.FirstOrDefault(x => IsModule(x, module)) is { } known)
			return known;

		var found = new TaskCompletionSource<IDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
		void OnDevice(object sender, DeviceEventArgs e)
		{
			if (IsModule(e.Device, module))
				found.TrySetResult(e.Device);
		}
		void OnTimedOut(object sender, EventArgs e) => found.TrySetResult(null);

		_scanService.DeviceAdvertised += OnDevice;
		_scanService.BluetoothScanTimedOut += OnTimedOut;
		try
		{
			if (settings.RestartScan)
				await _scanService.StopScanningAsync();
			using var registration = token.Register(() => found.TrySetResult(null));
			_scanService.StartScanning(ScanMode.LowLatency, settings.ScanTimeoutSeconds * 1000, token);
			return await found.Task;
		}
		finally
		{
			_scanService.DeviceAdvertised -= OnDevice;
			_scanService.BluetoothScanTimedOut -= OnTimedOut;
			await _scanService.StopScanningAsync();
		}
	}

	private static bool IsModule(IDevice device, BravodexModule module) =>
		device != null && module != null && (device.Id == module.BleGuid || string.Equals(device.Name, module.Name, StringComparison.OrdinalIgnoreCase));

	private void OnBluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
	{
		if (e.NewState == BluetoothState.On && _retrySettings is { } settings)
			_ = Task.Run(() => Connect(settings));
	}

	private void Fail(BLEFailEventArgs args)
	{
		Logger.Singleton.Warn(nameof(BluetoothService), $"{args.Reason} {args.DeviceName} {args.InnerException?.Message}");
		OnError?.Invoke(this, args);
	}
}
