/*
 * Drives the firmware update screen for the module passed in as the navigation parameter.
 * Initialize hands the module to the firmware service and routes the service's progress callback
 * into Progress. ViewCreated then connects, fetches calibration, compares the current and latest
 * firmware versions and picks a view state. The update and recover commands are enabled only while
 * the service reports USB power, which is re-read on each Bluetooth battery message. When the view
 * finishes, ViewDestroy cancels any running transfer and disconnects the module.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.ViewModels.BravodexDevice.Models;

namespace SolsaVel.Core.ViewModels.BravodexDevice
{
	/// <summary>
	/// Parameter is the BravodexModule being updated; its Name fills the screen and its ID keys the
	/// stored update progress used by recovery.
	/// </summary>
	public class UpdateFirmwareViewModel : BaseViewModel<BravodexModule>
	{
		private string _viewTitle = "Update Firmware";
		public string ViewTitle
		{
			get { return _viewTitle; }
			set { SetProperty(ref _viewTitle, value); }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value); }
		}

		private bool _isPluggedInViaUsb = false;
		public bool IsPluggedInViaUsb
		{
			get { return _isPluggedInViaUsb; }
			set { SetProperty(ref _isPluggedInViaUsb, value); }
		}

		private bool _connectToUsbWarningVisible = false;
		public bool ConnectToUsbWarningVisible
		{
			get { return _connectToUsbWarningVisible; }
			set { SetProperty(ref _connectToUsbWarningVisible, value); }
		}

		/// <summary>
		/// Starts as Connecting, so the view shows that state before ViewCreated finishes its first
		/// round trip to the device.
		/// </summary>
		private UpdateFirmwareViewState _updateFirmwareViewState = UpdateFirmwareViewState.Connecting;
		public UpdateFirmwareViewState UpdateFirmwareViewState
		{
			get { return _updateFirmwareViewState; }
			set { SetProperty(ref _updateFirmwareViewState, value); }
		}

		private FirmwareVersion _currentFirmwareVersion;
		public FirmwareVersion CurrentFirmwareVersion
		{
			get { return _currentFirmwareVersion; }
			set { SetProperty(ref _currentFirmwareVersion, value); }
		}

		private FirmwareVersion _latestFirmwareVersion;
		public FirmwareVersion LatestFirmwareVersion
		{
			get { return _latestFirmwareVersion; }
			set { SetProperty(ref _latestFirmwareVersion, value); }
		}

		/// <summary>
		/// Stays null when either version could not be read, or when the latest version is not
		/// newer and the developer repeat setting is off. RefreshViewAsync uses null to choose
		/// between the up-to-date and error branches.
		/// </summary>
		private FirmwareUpdate _firmwareUpdate;
		public FirmwareUpdate FirmwareUpdate
		{
			get { return _firmwareUpdate; }
			set { SetProperty(ref _firmwareUpdate, value); }
		}

		/// <summary>
		/// Percentage pushed in by the firmware service through the NotifyProgressUpdated callback
		/// that Initialize sets.
		/// </summary>
		private int _progress = 0;
		public int Progress
		{
			get { return _progress; }
			set { SetProperty(ref _progress, value); }
		}

		private IMvxAsyncCommand _updateFirmwareCommand;
		public IMvxAsyncCommand UpdateFirmwareCommand
		{
			get
			{
				// Both commands share CanUpdateFirmware, so they stay disabled until CheckUsbAsync
				// sets IsPluggedInViaUsb and raises CanExecuteChanged.
				_updateFirmwareCommand = _updateFirmwareCommand ?? new MvxAsyncCommand(OnUpdateFirmwareCommand, CanUpdateFirmware);
				return _updateFirmwareCommand;
			}
		}

		private IMvxAsyncCommand _recoverFirmwareCommand;
		public IMvxAsyncCommand RecoverFirmwareCommand
		{
			get
			{
				_recoverFirmwareCommand = _recoverFirmwareCommand ?? new MvxAsyncCommand(OnRecoverFirmwareCommand, CanUpdateFirmware);
				return _recoverFirmwareCommand;
			}
		}

		/// <summary>
		/// A new source is made for each update or recovery run, and ViewDestroy cancels the latest
		/// one so that leaving the screen stops a transfer in progress.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		private CancellationToken _cancellationToken;

		/// <summary>
		/// Holds the battery subscription made in ViewCreated; ViewDestroy unsubscribes, disposes
		/// and clears it only when the view is finishing.
		/// </summary>
		private MvxSubscriptionToken _batteryEventToken;

		private IFirmwareService _firmwareService;
		private IMainThreadService _mainThreadService;
		private readonly IMvxMessenger _messengerService;

		public UpdateFirmwareViewModel(IFirmwareService firmwareService, IMainThreadService mainThreadService, IMvxNavigationService navigationService, IMvxMessenger messengerService)
			: base(navigationService)
		{
			_firmwareService = firmwareService;
			_mainThreadService = mainThreadService;
			_messengerService = messengerService;
		}

		public override async Task Initialize()
		{
			Name = this.Parameter.Name;
			// Wired before the service is initialised, so any progress the service reports from
			// this point on reaches Progress.
			_firmwareService.NotifyProgressUpdated = OnNotifyProgressUpdated;

			_messengerService.Subscribe<BluetoothBatteryEventMessage>(OnBatteryUpdateReceived);
			await _firmwareService.InitializeAsync(this.Parameter);

			await base.Initialize();
		}

		public override async void ViewCreated()
		{
			// ??= keeps a single subscription if the view is created again after a non-finishing
			// destroy, because the token is cleared only when the view finishes.
			_batteryEventToken ??= _messengerService.Subscribe<BluetoothBatteryEventMessage>(OnBatteryUpdateReceived);
			this.DisplayViewState(UpdateFirmwareViewState.Connecting);

			try
			{
				// The module must be connected before calibration and version reads;
				// FirmwareUpdate is computed here and then computed again inside RefreshViewAsync.
				await ConnectToDeviceAsync();
				await _firmwareService.RetrieveLatestCalibrationAsync();

				FirmwareUpdate = await CheckForFirmwareUpdateAsync();

				await RefreshViewAsync();
			}
			catch (Exception e)
			{
				// Any failure while connecting or reading versions shows ConnectionError rather
				// than the Error state used by the commands.
				this.DisplayViewState(UpdateFirmwareViewState.ConnectionError);
				Logger.Singleton.LogException(e);
			}

			base.ViewCreated();
		}

		public override async void ViewDestroy(bool viewFinishing = true)
		{
			// A destroy that is not finishing keeps the connection, the callback and the
			// subscription in place.
			if (viewFinishing)
			{
				if (_batteryEventToken != null)
				{
					_messengerService.Unsubscribe<BluetoothBatteryEventMessage>(_batteryEventToken);
				}
				_batteryEventToken?.Dispose();
				_batteryEventToken = null;

				// Cancels the token given to the running update or recovery; the source is null
				// when no run has started.
				_cancellationTokenSource?.Cancel();

				// Cleared so the service stops calling back into this view model once the view is
				// gone.
				_firmwareService.NotifyProgressUpdated = null;
				await _firmwareService.DisconnectFromModuleAsync();
			}

			base.ViewDestroy(viewFinishing);
		}

		private async Task OnUpdateFirmwareCommand()
		{
			// The tracked version falls back to an empty string when no update or latest version
			// is known.
			AnalyticsService.Track(AnalyticsConstants.UserEvents.UpdatedFirmwareEvent, (AnalyticsConstants.Properties.VersionProperty, FirmwareUpdate?.LatestFirmwareVersion?.Name ?? ""));
			this.DisplayViewState(UpdateFirmwareViewState.Updating);

			try
			{
				// After the transfer, RefreshViewAsync reads both versions again, so a finished
				// update ends on UpToDate and an incomplete one on Error.
				await UpdateFirmwareAsync(this.FirmwareUpdate);
				await RefreshViewAsync();
			}
			catch (Exception e)
			{
				this.DisplayViewState(UpdateFirmwareViewState.Error);
				Logger.Singleton.Error("UpdateFirmwareViewModel.OnUpdateFirmwareCommand", e.ToString());
			}
		}

		private bool CanUpdateFirmware()
		{
			// USB power is the only gate for both commands; neither the view state nor
			// FirmwareUpdate is checked here.
			return IsPluggedInViaUsb;
		}

		private async Task OnRecoverFirmwareCommand()
		{
			this.DisplayViewState(UpdateFirmwareViewState.Updating);

			try
			{
				// Recovery is handed the same FirmwareUpdate, which is null when no newer version
				// was found.
				await RecoverFirmwareAsync(this.FirmwareUpdate);
				await RefreshViewAsync();
			}
			catch (Exception e)
			{
				this.DisplayViewState(UpdateFirmwareViewState.Error);
				Logger.Singleton.Error("UpdateFirmwareViewModel.OnUpdateFirmwareCommand", e.ToString());
			}
		}

		private async Task ConnectToDeviceAsync()
		{
			await _firmwareService.ConnectToModuleAsync();
		}

		private async Task<FirmwareUpdate> CheckForFirmwareUpdateAsync()
		{
			FirmwareUpdate output = null;

			CurrentFirmwareVersion = await _firmwareService.GetCurrentFirmwareVersionAsync();

			LatestFirmwareVersion = await _firmwareService.GetLatestFirmwareVersionAsync();

			// Both versions must be known; if either read returned null, no update is offered.
			if (_currentFirmwareVersion != null && _latestFirmwareVersion != null)
			{
				// An update is offered when Versions.IsGreaterThan ranks the latest name above the
				// current one, or on every check when RepeatFirmwareUpdates is set.
				if (Versions.IsGreaterThan(_latestFirmwareVersion.Name, _currentFirmwareVersion.Name) || DeveloperSettings.RepeatFirmwareUpdates)
				{
					output = new FirmwareUpdate(_currentFirmwareVersion, _latestFirmwareVersion);
				}
			}

			return output;
		}

		private async Task CheckUsbAsync()
		{
			await Task.FromResult(0);
			this.IsPluggedInViaUsb = _firmwareService.IsPluggedInViaUsb;

			// The warning shows only while an update is on offer and USB is absent; in any other
			// state it stays hidden.
			this.ConnectToUsbWarningVisible = UpdateFirmwareViewState is UpdateFirmwareViewState.UpdateAvailable && !this.IsPluggedInViaUsb;

			// Raised so that bound buttons query CanUpdateFirmware again after the USB flag
			// changes.
			this.UpdateFirmwareCommand.RaiseCanExecuteChanged();
			this.RecoverFirmwareCommand.RaiseCanExecuteChanged();
		}

		private async Task UpdateFirmwareAsync(FirmwareUpdate firmwareUpdate)
		{
			_cancellationTokenSource = new CancellationTokenSource();
			_cancellationToken = _cancellationTokenSource.Token;

			await _firmwareService.PerformFirmwareUpdateAsync(firmwareUpdate, _cancellationToken);
		}

		private async Task RecoverFirmwareAsync(FirmwareUpdate firmwareUpdate)
		{
			_cancellationTokenSource = new CancellationTokenSource();
			_cancellationToken = _cancellationTokenSource.Token;

			// Progress stored for this module ID from an earlier run decides whether the device is
			// cleared first.
			var lastProgress = AppDeviceSettings.GetFirmwareUpdateProgress(this.Parameter.ID);
			// For example, a stored value of 60 gives true, while 100 or 30 give false: a run that
			// stopped at or past halfway without finishing is cleared before it is rewritten.
			var shouldClearBeforeUpdating = lastProgress >= 50 && lastProgress != 100;

			await _firmwareService.PerformFirmwareRecoveryAsync(firmwareUpdate, shouldClearBeforeUpdating, _cancellationToken);
		}

		private void OnNotifyProgressUpdated(int progress)
		{
			this.Progress = progress;
		}

		private void OnBatteryUpdateReceived(BluetoothBatteryEventMessage bluetoothBatteryEventMessage)
		{
			// Not awaited, yet it runs to completion here, because its only await is on a task
			// that has already completed.
			this.CheckUsbAsync();
		}

		private async Task RefreshViewAsync()
		{
			FirmwareUpdate = await CheckForFirmwareUpdateAsync();
			var progress = await _firmwareService.GetModuleUpdateProgressAsync();

			// An update whose previous version is named "N/A" means the current firmware could not
			// be identified, so it falls to the Error branch instead of being offered.
			if (this.FirmwareUpdate != null && this.FirmwareUpdate.PreviousFirmwareVersion.Name != "N/A")
			{
				this.DisplayViewState(UpdateFirmwareViewState.UpdateAvailable);
				await CheckUsbAsync();
				this.UpdateFirmwareCommand.RaiseCanExecuteChanged();
				this.RecoverFirmwareCommand.RaiseCanExecuteChanged();
			}
			else if (progress != 100 || this.FirmwareUpdate?.PreviousFirmwareVersion?.Name == "N/A")
			{
				// Reached when the module reports progress other than 100 (for example 40 after an
				// interrupted run) or an "N/A" version; USB is still checked so that recovery can
				// be enabled.
				this.DisplayViewState(UpdateFirmwareViewState.Error);
				await CheckUsbAsync();
				this.UpdateFirmwareCommand.RaiseCanExecuteChanged();
				this.RecoverFirmwareCommand.RaiseCanExecuteChanged();
			}
			else
			{
				// Reached only when no update is on offer and progress is exactly 100; USB state
				// is not refreshed on this path.
				this.DisplayViewState(UpdateFirmwareViewState.UpToDate);
			}
		}

		private void DisplayViewState(UpdateFirmwareViewState updateFirmwareViewState)
		{
			// The state change is posted to the main thread because callers include async
			// continuations and message handlers that may run off the UI thread.
			_mainThreadService.BeginInvokeOnMainThread(() => UpdateFirmwareViewState = updateFirmwareViewState);
		}
	}
}
