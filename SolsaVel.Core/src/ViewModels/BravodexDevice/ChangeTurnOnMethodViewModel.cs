/*
 * Lets the user choose rotate or double tap as the module's turn-on method, writes that choice to
 * the device over Bluetooth and returns the resulting double-tap level as Result. The parameter
 * struct carries the module, the navigation context and the level the device is known to have;
 * Initialize uses them for the texts and the starting selection. Appearing starts a background
 * connection to the module, and disappearing cancels any pending write and the connection. Apply
 * confirms a double-tap choice, maps the choice to a level, writes it through the command
 * characteristic, reads the level back and then moves on according to the context.
 */
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.OnBoarding;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Bluetooth;

namespace SolsaVel.Core.ViewModels.BravodexDevice
{
    /// <summary>
    /// Passed by value. A default instance has a null module, the zero value of Context and no
    /// current level.
    /// </summary>
    public struct ChangeTurnOnMethodParameter
    {
        public BravodexModule Module { get; set; }
        public Context Context { get; set; }
        /// <summary>
        /// Null means the device's level is not known. Initialize then keeps Rotate selected, and
        /// OnApply never treats the result as unchanged.
        /// </summary>
        public DoubleTapLevel? CurrentDoubleTapLevel { get; set; }

        public ChangeTurnOnMethodParameter(BravodexModule module, Context context, DoubleTapLevel? currentDoubleTapLevel = null)
        {
            Module = module;
            Context = context;
            CurrentDoubleTapLevel = currentDoubleTapLevel;
        }
    }

    public class ChangeTurnOnMethodViewModel : BaseViewModelReturn<ChangeTurnOnMethodParameter, DoubleTapLevel>
    {
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Supplies the current module whenever the parameter carries none.
        /// </summary>
        private readonly ICalnoFen _deviceController;
        private readonly IBluetoothService _bluetoothService;
        private readonly IBluetoothCharacteristicService _bluetoothCharacteristicService;
        private readonly IBluetoothFirmwareStatusService _bluetoothFirmwareStatusService;
        private readonly IToastService _toastService;
        private readonly IAppStartupService _appStartupService;
        private readonly IBrowserService _browserService;
        /// <summary>
        /// Replaced on each apply that reaches the write. ViewDisappearing cancels it, which stops
        /// the write block and the read-back at their next token use.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Keeps a second apply from starting while one is still running.
        /// </summary>
        private bool _isBusy;
        private string _title;
        private string _description;
        /// <summary>
        /// Starts on Rotate, so Rotate is shown selected when no current level is supplied.
        /// </summary>
        private TurnOnMethod _turnOnMethod = TurnOnMethod.Rotate;
        private string _applyButtonText;

        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public string Description { get => _description; set => SetProperty(ref _description, value); }
        public TurnOnMethod TurnOnMethod { get => _turnOnMethod; set => SetProperty(ref _turnOnMethod, value); }

        public string ApplyButtonText { get => _applyButtonText; set => SetProperty(ref _applyButtonText, value); }

        private IMvxCommand _linkCommand;
        public IMvxCommand LinkCommand =>
            _linkCommand ?? (_linkCommand = new MvxAsyncCommand(OnLink));

        private IMvxCommand _rotateSelectedCommand;
        public IMvxCommand RotateSelectedCommand =>
            _rotateSelectedCommand ?? (_rotateSelectedCommand = new MvxCommand(OnRotateSelected));

        private IMvxCommand _doubleTapSelectedCommand;
        public IMvxCommand DoubleTapSelectedCommand =>
            _doubleTapSelectedCommand ?? (_doubleTapSelectedCommand = new MvxCommand(OnDoubleTapSelected));

        private IMvxCommand _applyCommand;
        public IMvxCommand ApplyCommand =>
            _applyCommand ?? (_applyCommand = new MvxAsyncCommand(OnApply));

        public ChangeTurnOnMethodViewModel(
            IMvxNavigationService navigationService,
            ICalnoFen deviceController,
            IDialogService dialogService,
            IBluetoothService bluetoothService,
            IBluetoothCharacteristicService bluetoothCharacteristicService,
            IBluetoothFirmwareStatusService bluetoothFirmwareStatusService,
            IToastService toastService,
            IBrowserService browserService,
            IAppStartupService appStartupService

        ) : base(navigationService)
        {
            _deviceController = deviceController;
            _dialogService = dialogService;
            _bluetoothService = bluetoothService;
            _bluetoothCharacteristicService = bluetoothCharacteristicService;
            _bluetoothFirmwareStatusService = bluetoothFirmwareStatusService;
            _toastService = toastService;
            _appStartupService = appStartupService;
            _browserService = browserService;
        }

        public override Task Initialize()
        {
            var module = Parameter.Module ?? _deviceController.CurrentModule();

            // Title and apply button text depend on context: the new-device flow shows the
            // added-device header and Continue, and other contexts show the turn-on method title
            // and Apply.
            Title = Parameter.Context == Context.NewDevice ? Localisation.Device_Added_Header : Localisation.Turn_On_Method_Title;
            // module.DisplayName is read only outside the new-device context, because the
            // new-device description has no module name in it.
            Description = Parameter.Context == Context.NewDevice ? Localisation.Turn_On_Method_Device_Added : string.Format(Localisation.Turn_On_Method_Device_Connected, module.DisplayName);
            ApplyButtonText = Parameter.Context == Context.NewDevice ? Localisation.Common_Continue : Localisation.Common_Apply;

            // Any known level other than Rotate, including Unknown, selects DoubleTap.
            if (Parameter.CurrentDoubleTapLevel.HasValue) TurnOnMethod = Parameter.CurrentDoubleTapLevel == DoubleTapLevel.Rotate ? TurnOnMethod.Rotate : TurnOnMethod.DoubleTap;

            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Resolved again here with the same fallback as Initialize, not stored between the two
            // calls.
            var module = Parameter.Module ?? _deviceController.CurrentModule();

            // Started on the thread pool and not awaited, so ViewAppeared returns while the
            // connection proceeds.
            _ = Task.Run(() => _bluetoothService.Connect(new BLEConnectionSettings
            {
                RestartScan = false,
                RetryOnBLEStateChange = true,
                Device = module
            }));
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            // Cancels only a source that exists and is not already cancelled.
            if (_cancellationTokenSource?.IsCancellationRequested == false) _cancellationTokenSource?.Cancel();
            // The connection cancel also runs in the background without being awaited.
            _ = Task.Run(() => _bluetoothService.Cancel());
        }
        /// <summary>
        /// Tracks which method was on screen when help was requested. It then shows the in-app
        /// learn-more screen for that method when the toggle is on, or otherwise opens the help
        /// page in the browser.
        /// </summary>
        private Task OnLink()
        {
            // anylitics
            AnalyticsService.Track(AnalyticsConstants.UserEvents.LearnMoreModuleBootMethodEvent, (AnalyticsConstants.Properties.BootMethodProperty, TurnOnMethod == TurnOnMethod.Rotate ? AnalyticsConstants.Values.RotateValue : AnalyticsConstants.Values.DoubleTapValue));
            return FeatureToggle.ShowTurnOnMethodLearnMoreScreens ? NavigationService.Navigate<TurnOnMethodLearnMoreViewModel, TurnOnMethod>(TurnOnMethod) : _browserService.OpenBrowser(BrowserService.TurnOnMethodHelpUrl);
        }

        private void OnRotateSelected() => TurnOnMethod = TurnOnMethod.Rotate;
        private void OnDoubleTapSelected() => TurnOnMethod = TurnOnMethod.DoubleTap;

        private async Task OnApply()
        {
            // A tap while IsBusy is already set returns at once.
            if (IsBusy) return;
            IsBusy = true;

            // Double tap must be confirmed: shouldCancel starts true for it, and only the dialog's
            // Yes handler clears it. Rotate needs no confirmation.
            var shouldCancel = TurnOnMethod != TurnOnMethod.Rotate;

            if (TurnOnMethod == TurnOnMethod.DoubleTap) await _dialogService.ShowOptionsAsync(
                Localisation.Common_Are_You_Sure,
                Localisation.Turn_On_Method_Double_Tap_Dialog_Description,
                (Localisation.Common_Yes, () => {
                    // Only Yes clears the flag; the Go Back handler does nothing, so the apply is
                    // abandoned.
                    shouldCancel = false;
                    return Task.CompletedTask;
                }),
                ButtonStyle.Negative,
                DialogIcon.Information,
                (Localisation.Common_Go_Back, () => Task.CompletedTask),
                ButtonStyle.Positive,
                null,
                ButtonStyle.Neutral,
                null,
                Orientation.Horizontal,
                true,
                null);

            // IsBusy is cleared before leaving, so the apply button works again.
            if (shouldCancel)
            {
                IsBusy = false;
                return;
            }

            // Rotate maps to Rotate. Double tap keeps the device's current level when it is a real
            // tap level and otherwise uses Medium. For example, a current level of Unknown, Rotate
            // or none yields Medium, while any other known level is kept.
            if (TurnOnMethod == TurnOnMethod.Rotate) Result = DoubleTapLevel.Rotate;
            else Result = Parameter.CurrentDoubleTapLevel.HasValue && Parameter.CurrentDoubleTapLevel != DoubleTapLevel.Unknown && Parameter.CurrentDoubleTapLevel != DoubleTapLevel.Rotate ? Parameter.CurrentDoubleTapLevel.Value : DoubleTapLevel.Medium;

            // When the chosen level matches the known one, nothing is written and the screen
            // closes. A null current level never matches.
            if (Parameter.CurrentDoubleTapLevel == Result)
            {
                // No changes
                await Close();
                return;
            }

            // A fresh source ensures that a cancel from an earlier disappearance does not stop
            // this write.
            _cancellationTokenSource = new CancellationTokenSource();
            // The work runs through BluetoothTask.Run under this token and name. The continueWith
            // callback only clears IsBusy.
            await BluetoothTask.Run(_cancellationTokenSource.Token, "ChangeTurnOnMethodViewModel.OnApply", async () =>
            {
                Logger.Singleton.Info(nameof(BravodexDeviceDetailsViewModel), $"Requesting Double Tap Value to {Result}");
                
                // Checks the token before any Bluetooth work starts.
                if (_cancellationTokenSource?.IsCancellationRequested ?? false) return;

                // Without a command handler or a device, this returns with no dialog; the
                // read-back below then sets Result to what the device reports.
                if (await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.Command, _cancellationTokenSource?.Token ?? default) is not CommandCharacteristicHandler commandHandler || _cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null) return;
                // Sets the busy flag again inside the block while the write is sent.
                IsBusy = true;

                // Sends the chosen level through the command characteristic and gets back a code,
                // which is compared with SUCCESS_CODE.
                var resultCode = await commandHandler.SendDoubleTapLevel(Result, _cancellationTokenSource?.Token ?? default);
                if (_cancellationTokenSource?.IsCancellationRequested ?? false) return;

                // On success this shows a short toast and tracks the method set. Any other code is
                // logged with its value and shown as an error dialog, leaving Result for the
                // read-back below to correct.
                if (resultCode == BaseCharacteristicHandler.SUCCESS_CODE)
                {
                    Logger.Singleton.Info(nameof(BravodexDeviceDetailsViewModel), $"Setting Double Tap Value to {Result} Succeeded");

                    string successMessage;
                    if (Result == DoubleTapLevel.Rotate)
                    {
                        successMessage = Localisation.Bravodex_Device_Details_Rotate_Success_Toast;

                        // anylitics
                        AnalyticsService.Track(AnalyticsConstants.UserEvents.ChangedModuleBootMethodEvent, (AnalyticsConstants.Properties.BootMethodProperty, AnalyticsConstants.Values.RotateValue));
                    }
                    else
                    {
                        successMessage = Localisation.Bravodex_Device_Details_Double_Tap_Activation_Success_Toast;
                        // anylitics
                        AnalyticsService.Track(AnalyticsConstants.UserEvents.ChangedModuleBootMethodEvent, (AnalyticsConstants.Properties.BootMethodProperty, AnalyticsConstants.Values.DoubleTapValue));
                    }

                    _toastService.Show(successMessage, ToastDuration.Short);
                }
                else
                {
                    Logger.Singleton.Warn(nameof(BravodexDeviceDetailsViewModel), $"Setting Turn on Method to {Result} Failed! Result Code [{resultCode}]");

                    await _dialogService.ShowOkAsync(
                        Localisation.Bravodex_Device_Details_Turn_On_Method_Failed_Dialog_Title,
                        Localisation.Bravodex_Device_Details_Turn_On_Method_Failed_Dialog_Body
                    );
                }
            }, continueWith: (succeeded) => IsBusy = false);

            // Get the double tap level the device is set to, and make sure it is 'Result'
            var doubleTapLevel = await _bluetoothFirmwareStatusService.GetCurrentDoubleTapLevelAsync(_cancellationTokenSource.Token);
            // The read-back also runs after a skipped or failed write. A mismatch is logged and
            // Result becomes the level read (Unknown if the read fails), so a caller does not take
            // the change as made. Navigation still goes ahead.
            if (Result != doubleTapLevel)
            {
                Logger.Singleton.Error(nameof(ChangeTurnOnMethodViewModel), $"Turn on Method requested was {Result} but device (still) set to {doubleTapLevel}");
                Result = doubleTapLevel;
            }

            // Onboarding moves on to the next startup stage, a new device goes on to the turn-on
            // instructions, and any other context closes this screen.
            switch (Parameter.Context)
            {
                case Context.OnBoarding:
                    await _appStartupService.GoToNextStage();
                    break;
                case Context.NewDevice:
                    await NavigationService.Navigate<TurnOnMethodInstructionViewModel>();
                    break;
                default:
                    await Close();
                    break;
            }
        }
    }
}
