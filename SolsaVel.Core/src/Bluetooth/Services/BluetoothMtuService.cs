/*
 * When the CheckMTUOnConnection toggle is on, asks for a larger BLE MTU each time the base class
 * attaches a device, then logs the value the request returns and reports it to analytics. Attach
 * starts the request on a background task and returns at once. Detach cancels any request still in
 * flight and resolves the pending attach completion as false.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services;

public class BluetoothMtuService : BaseBluetoothCharacteristicService, IBluetoothMtuService
{
	private const int RequestedMtuSize = 147;

	private readonly IAnalyticsService _analyticsService;
	private CancellationTokenSource _connectCancellationSource;
	private TaskCompletionSource<bool> _attachCompletionSource = new TaskCompletionSource<bool>();

	public BluetoothMtuService(IAnalyticsService analyticsService, IBluetoothCharacteristicService bluetoothCharacteristicService, IBluetoothConnectionService bluetoothConnectionService):
		base(bluetoothCharacteristicService, bluetoothConnectionService)
	{
		_analyticsService = analyticsService;
	}

	protected override void Attach(IDevice device)
	{
		if(device == null || !FeatureToggle.CheckMTUOnConnection) return;

		// Each attach gets a fresh source and completion, captured in locals, so the background
		// work keeps its own token and completion even if a later attach replaces the fields.
		var attachCompletionSource = new TaskCompletionSource<bool>();
		_attachCompletionSource = attachCompletionSource;
		var connectCancellationSource = new CancellationTokenSource();
		_connectCancellationSource = connectCancellationSource;

		Task.Run(async () => 
		{
			await BluetoothTask.Run(connectCancellationSource.Token, nameof(BluetoothMtuService) + "." + nameof(Attach), async () =>
			{
				var token = connectCancellationSource.Token;
				token.ThrowIfCancellationRequested();

				var mtu = await device.RequestMtuAsync(RequestedMtuSize);
				token.ThrowIfCancellationRequested();
				Logger.Singleton.Info(nameof(BluetoothMtuService), $"MTU [{mtu}]");
				_analyticsService.Track(AnalyticsConstants.SystemEvents.DeviceMtu, (AnalyticsConstants.Properties.MtuValue, mtu));
			},

			continueWith: (bool succeeded) =>
			{
				attachCompletionSource.TrySetResult(succeeded);
			});
		}, _connectCancellationSource.Token);
	}

	protected override void Detach()
	{
		_connectCancellationSource?.Cancel();
		// TrySetResult leaves a completion untouched if the attach work has already resolved it.
		_attachCompletionSource?.TrySetResult(false);
	}
}
