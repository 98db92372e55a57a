/*
 * Drives the onboarding practice screen, where the user connects a Bluetooth device and takes a
 * trial measurement that is then graded. The screen is a state machine held in State: each change
 * of State is followed by Update, which refreshes the bound text through UpdateStateUI and then
 * starts whatever that state needs (connecting, pausing the battery service, starting the
 * measurement, or tearing practice down). The continue button advances the machine through
 * OnFinish, while Bluetooth and measurement-controller events push it into practice sub-states or
 * error states. ViewCreated must subscribe those handlers before any connection starts, and
 * ViewDestroy unsubscribes them and stops practice. The last result's warnings and the timer state
 * decide the feedback text and the Grade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using BravaFen;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    /// <summary>
    /// Screen model for the practice step; the View binds to its State, text, timer and grade
    /// properties.
    /// </summary>
    public class OnBoardingMeasurementPracticeViewModel : BaseOnBoardingViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IBluetoothService _bluetoothService;
        private readonly IBluetoothBatteryService _batteryService;
        private readonly IScreenDimService _screenDimService;
        private readonly IMeasurementController _measurementController;

        /// <summary>
        /// Set on first appearance so the initial Update runs once per view creation; ViewCreated
        /// clears it again.
        /// </summary>
        private bool _hasShown;
        /// <summary>
        /// Set once a Bluetooth failure has moved the screen to an error state, so further failures
        /// are ignored until KillPracticeMode clears it.
        /// </summary>
        private bool _hasFailed;
        /// <summary>
        /// Set when the view is finishing; Update then does nothing, and a cancelled connection no
        /// longer raises an error dialog.
        /// </summary>
        private bool _closeCancelled;
        /// <summary>
        /// Set only when the user confirms the skip dialog; OnNextStage stores it in the onboarding
        /// settings and sends it to analytics.
        /// </summary>
        private bool _didSkip;

        /// <summary>
        /// Result of the most recent measurement, or null before any; OnFinish and OnSkip use it to
        /// choose the skip dialog text and whether to ask at all.
        /// </summary>
        private MeasurementResult _lastMeasurementResult;
        /// <summary>
        /// Warnings from the latest result that belong to its last point; only replaced when that
        /// result has a last point.
        /// </summary>
        private List<BravodexWarning> _lastWarnings;

        protected override string AnalyticsPageClosedId => nameof(OnBoardingMeasurementPracticeViewModel);

        private OnBoardingPracticeState _state;
        /// <summary>
        /// Current step of the practice flow; each setter call is followed by Update so the UI and
        /// the side effects follow the new value.
        /// </summary>
        public OnBoardingPracticeState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _body;
        public string Body
        {
            get => _body;
            set => SetProperty(ref _body, value);
        }

        private string _feedbackTitle;
        public string FeedbackTitle
        {
            get => _feedbackTitle;
            set => SetProperty(ref _feedbackTitle, value);
        }

        private string _feedbackBody;
        public string FeedbackBody
        {
            get => _feedbackBody;
            set => SetProperty(ref _feedbackBody, value);
        }

        private string _primaryCTATitle;
        public string PrimaryCTATitle
        {
            get => _primaryCTATitle;
            set => SetProperty(ref _primaryCTATitle, value);
        }

        private bool _tapVideoVisible;
        public bool TapVideoVisible
        {
            get => _tapVideoVisible;
            set => SetProperty(ref _tapVideoVisible, value);
        }

        private float _timerProgress;
        public float TimerProgress
        {
            get => _timerProgress;
            set => SetProperty(ref _timerProgress, value);
        }

        private TimeSpan _timerRemaining;
        public TimeSpan TimerRemaining
        {
            get => _timerRemaining;
            set => SetProperty(ref _timerRemaining, value);
        }

        private bool _timerInProgress;
        public bool TimerInProgress
        {
            get => _timerInProgress;
            set => SetProperty(ref _timerInProgress, value);
        }

        private MeasurementTimerState _timerState;
        public MeasurementTimerState TimerState
        {
            get => _timerState;
            set => SetProperty(ref _timerState, value);
        }

        /// <summary>
        /// Timer lengths come straight from the measurement controller, so OnMeasurementTimerStart
        /// can start the countdown at its total duration.
        /// </summary>
        public MeasurementTimerDurations TimerDurations => _measurementController.Durations;

        /// <summary>
        /// Last raw event from the measurement controller, stored before its status is mapped to a
        /// practice sub-state.
        /// </summary>
        private BravodexEventArgs _moasureEvent;
        public BravodexEventArgs MoasureEvent
        {
            get => _moasureEvent;
            set => SetProperty(ref _moasureEvent, value);
        }

        private bool _isPracticing;
        public bool IsPracticing
        {
            get => _isPracticing;
            set => SetProperty(ref _isPracticing, value);
        }

        private bool _canSkip;
        public bool CanSkip
        {
            get => _canSkip;
            set => SetProperty(ref _canSkip, value);
        }

        private PracticeGrade _grade;
        public PracticeGrade Grade
        {
            get => _grade;
            set => SetProperty(ref _grade, value);
        }

        /// <summary>
        /// Only stores the services; no event is wired until ViewCreated, so nothing reacts to
        /// Bluetooth or measurement events before the view exists.
        /// </summary>
        public OnBoardingMeasurementPracticeViewModel(
            IDialogService dialogService,
            IDeviceInfoService deviceInfoService,
            IBluetoothService bluetoothService,
            IScreenDimService screenDimService,
            IMeasurementController measurementController,
            IAccountService accountService,
            IBluetoothBatteryService batteryService,
            IAppStartupService appStartupService,
            IMvxNavigationService navigationService) : base(accountService, appStartupService, navigationService)
        {
            _dialogService = dialogService;
            _deviceInfoService = deviceInfoService;
            _bluetoothService = bluetoothService;
            _batteryService = batteryService;
            _screenDimService = screenDimService;
            _measurementController = measurementController;
        }

        public override Task Initialize()
        {
            // Skipping is allowed only when a parameter exists and says the screen was not opened
            // from the help menu; a null Parameter gives null == false, which is false, so CanSkip
            // stays off.
            CanSkip = Parameter?.LaunchedFromHelpMenu == false;
            State = OnBoardingPracticeState.Intro;
            return base.Initialize();
        }

        /// <summary>
        /// Runs each time the view is built: it resets the close and shown flags, keeps the screen
        /// from dimming during practice, and wires every handler.
        /// </summary>
        public override void ViewCreated()
        {
            base.ViewCreated();

            _closeCancelled = false;
            _hasShown = false;

            // Add Event Listeners
            _screenDimService.Disable();

            // Each handler is removed before it is added, so a repeat ViewCreated on the same
            // instance leaves one subscription rather than two, and a single event never runs its
            // handler twice.
            _bluetoothService.OnConnected -= OnBluetootDeviceConnected;
            _bluetoothService.OnConnected += OnBluetootDeviceConnected;

            _bluetoothService.OnError -= OnBluetoothError;
            _bluetoothService.OnError += OnBluetoothError;

            _measurementController.TimerDidStart -= OnMeasurementTimerStart;
            _measurementController.TimerDidStart += OnMeasurementTimerStart;

            _measurementController.TimerDidEnd -= OnMeasurementTimerEnd;
            _measurementController.TimerDidEnd += OnMeasurementTimerEnd;

            _measurementController.TimerDidPause -= OnMeasurementTimerPause;
            _measurementController.TimerDidPause += OnMeasurementTimerPause;

            _measurementController.TimerDidResume -= OnMeasurementTimerResume;
            _measurementController.TimerDidResume += OnMeasurementTimerResume;

            _measurementController.TimerStateDidChange -= OnMeasurementTimerStateChange;
            _measurementController.TimerStateDidChange += OnMeasurementTimerStateChange;

            _measurementController.MeasurementResult -= OnMeasurementResult;
            _measurementController.MeasurementResult += OnMeasurementResult;

            _measurementController.MeasurementError -= OnMeasurementError;
            _measurementController.MeasurementError += OnMeasurementError;

            _measurementController.MeasurementEvent -= OnMeasurementEvent;
            _measurementController.MeasurementEvent += OnMeasurementEvent;
        }

        /// <summary>
        /// Teardown happens only when the view is really finishing; otherwise the handlers stay
        /// subscribed so practice can carry on after the view is rebuilt.
        /// </summary>
        public override async void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                // Set first so that any Update or cancellation error raised while teardown runs
                // returns early instead of changing the UI or showing a dialog.
                _closeCancelled = true;

                // None maps to the intro text in UpdateStateUI and makes OnFinish start again from
                // the beginning.
                State = OnBoardingPracticeState.None;
                _screenDimService.Enable();

                // Remove Event Listeners
                _bluetoothService.OnConnected -= OnBluetootDeviceConnected;

                _bluetoothService.OnError -= OnBluetoothError;

                _measurementController.TimerDidStart -= OnMeasurementTimerStart;

                _measurementController.TimerDidEnd -= OnMeasurementTimerEnd;

                _measurementController.TimerDidPause -= OnMeasurementTimerPause;

                _measurementController.TimerDidResume -= OnMeasurementTimerResume;

                _measurementController.TimerStateDidChange -= OnMeasurementTimerStateChange;

                _measurementController.MeasurementResult -= OnMeasurementResult;

                _measurementController.MeasurementEvent -= OnMeasurementEvent;

                _measurementController.MeasurementError -= OnMeasurementError;

                // Stops the measurement, cancels any pending Bluetooth connection and resumes the
                // battery service that Update paused in Connected.
                await KillPracticeMode();
            }

            // Because this method is async void, the base teardown runs only after
            // KillPracticeMode has finished; callers do not wait for it.
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// On the first appearance after ViewCreated, runs Update for the state set in Initialize
        /// (Intro), which only fills in the intro text.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Later appearances skip this, so returning to the screen does not restart a
            // connection or measurement.
            if (!_hasShown)
            {
                _hasShown = true;
                // Fire and forget just to ensure that ViewAppearing can continue.
                Task.Run(async () => await Update());
            }
        }

        /// <summary>
        /// Applies the current State: first the text and buttons through UpdateStateUI, then the
        /// work that state needs. Sub-states of practice and Done have no case here, so for them
        /// only the UI changes. Called after every State change in this class.
        /// </summary>
        private async Task Update()
        {
            // After the view is finishing or the base class reports closing, no UI change or
            // Bluetooth call is made.
            if (_closeCancelled || IsClosing)
            {
                return;
            }

            Logger.Singleton.Trace(nameof(OnBoardingMeasurementPracticeViewModel), $"Updating in State : {State}");

            UpdateStateUI();

            switch (State)
            {
                // RestartScan asks for a fresh scan; success arrives later through
                // OnBluetootDeviceConnected, and failure through OnBluetoothError.
                case OnBoardingPracticeState.Connecting:
                    await _bluetoothService.Connect(new BLEConnectionSettings
                    {
                        RestartScan = true,
                    });
                    break;
                // The battery service stays paused until KillPracticeMode resumes it.
                case OnBoardingPracticeState.Connected:
                    _batteryService.Pause();
                    break;
                // StartMeasuring sets a sub-state and calls Update again; that nested call finds a
                // sub-state with no case here and only refreshes the text.
                case OnBoardingPracticeState.Practice:
                    IsPracticing = true;
                    Grade = PracticeGrade.None;
                    await StartMeasuring();
                    break;
                // Each Bluetooth failure state stops the measurement and cancels the connection.
                // Error_MeasurementStartFailed and Error_MeasurementError have no case here, so
                // they only change the UI.
                case OnBoardingPracticeState.Error_NoBLE:
                case OnBoardingPracticeState.Error_NoModule:
                case OnBoardingPracticeState.Error_Denied:
                case OnBoardingPracticeState.Error_ConnectionFailed:
                case OnBoardingPracticeState.Error_Disconnected:
                    await KillPracticeMode();
                    break;
            }
        }

        /// <summary>
        /// Handles the primary button. Setup and error states move to the next state and return
        /// without leaving the screen. Every other state (Connecting, Practice and its sub-states,
        /// Error_NoModule, Done) falls through to the finishing path, which may ask for
        /// confirmation before leaving.
        /// </summary>
        protected override async Task OnFinish()
        {
            Logger.Singleton.Trace(nameof(OnBoardingMeasurementPracticeViewModel), $"OnFinish in State : {State}");

            // Each case sets the next State and calls Update, then returns so the screen is not
            // closed.
            switch (State)
            {
                // From the no-device intro, Continue starts the connection.
                case OnBoardingPracticeState.IntroNoConnectedDevice:
                    State = OnBoardingPracticeState.Connecting;
                    await Update();
                    return;
                case OnBoardingPracticeState.Connected:
                    State = OnBoardingPracticeState.Practice;
                    await Update();
                    return;
                // Try Again on a Bluetooth or measurement error always restarts from Connecting,
                // even when the error came from a measurement on a device that is already
                // connected.
                case OnBoardingPracticeState.Error_NoBLE:
                case OnBoardingPracticeState.Error_Denied:
                case OnBoardingPracticeState.Error_ConnectionFailed:
                case OnBoardingPracticeState.Error_Disconnected:
                case OnBoardingPracticeState.Error_MeasurementStartFailed:
                case OnBoardingPracticeState.Error_MeasurementError:
                    State = OnBoardingPracticeState.Connecting;
                    await Update();
                    return;

                // WillInstantlyConnect decides whether to go straight to Connecting or first show
                // the no-device intro with the tap video; a null service counts as false.
                case OnBoardingPracticeState.None:
                case OnBoardingPracticeState.Intro:
                    State = _bluetoothService?.WillInstantlyConnect ?? false
                        ? OnBoardingPracticeState.Connecting
                        : OnBoardingPracticeState.IntroNoConnectedDevice;
                    await Update();
                    return;
            }

            // The warning dialog is shown only in the onboarding flow; opened from the help menu,
            // or with no Parameter, the screen finishes without asking.
            if (Parameter?.LaunchedFromHelpMenu == false)
            {
                // Asks for confirmation when there are no points, or fewer than three points that
                // pass IsDefaultPoint. Example: 2 such points gives 2 < 3, so the dialog appears;
                // with 3 it does not.
                if (_lastMeasurementResult?.Result?.Points is null ||
                    _lastMeasurementResult?.Result?.Points?.Count(x => x.IsDefaultPoint()) < 3 == true)
                {
                    var cancelled = false;

                    var body = Localisation.On_Boarding_Measurement_Practice_Skip_Dialog_Body_Some_Practice;

                    // With no measurement at all the dialog uses the no-practice text; otherwise
                    // it uses the some-practice text.
                    if (_lastMeasurementResult == null)
                    {
                        body = Localisation.On_Boarding_Measurement_Practice_Skip_Dialog_Body_No_Practice;
                    }

                    // The callback passed last only sets cancelled; the flag is read after the
                    // dialog task completes.
                    await _dialogService.ShowConfirmationCancelAsync(
                        Localisation.On_Boarding_Measurement_Practice_Skip_Dialog_Title,
                        body,
                        Localisation.On_Boarding_Measurement_Practice_Skip_Dialog_Confirmation,
                        Localisation.Common_Cancel,
                        DialogIcon.None,
                        null,
                        () =>
                        {
                            cancelled = true;
                            return Task.CompletedTask;
                        });

                    // Cancelling keeps the user on the screen with practice still running.
                    if (cancelled)
                    {
                        return;
                    }
                }
            }

            // Practice is stopped before the base class moves on, so the device and the battery
            // service are released first.
            await KillPracticeMode();

            await base.OnFinish();
        }

        /// <summary>
        /// Tears practice down in order: the flag and failure guard are reset, the measurement is
        /// stopped, then the Bluetooth connection is cancelled and the battery service resumed.
        /// Called from error states in Update, on finish, on skip and on destroy.
        /// </summary>
        private async Task KillPracticeMode()
        {
            IsPracticing = false;
            _hasFailed = false;
            await StopMeasuring();
            await _bluetoothService.Cancel();
            // Matches the Pause done in Update for the Connected state.
            _batteryService.Resume();
        }

        /// <summary>
        /// Sets the bound text and buttons for State. Main states set the title, body, primary
        /// button text, CanContinue and tap video. Practice sub-states change only the title and
        /// body, so the button and CanContinue keep the values set by Practice.
        /// </summary>
        private void UpdateStateUI()
        {
            switch (State)
            {
                case OnBoardingPracticeState.None:
                case OnBoardingPracticeState.Intro:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Intro;

                    PrimaryCTATitle = Localisation.Common_Continue;

                    // ClearPracticeUI also drops any feedback and grade left from an earlier
                    // attempt when returning to the intro.
                    CanContinue = true;
                    TapVideoVisible = false;

                    ClearPracticeUI();
                    break;
                }

                case OnBoardingPracticeState.IntroNoConnectedDevice:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Intro_No_Device_Connected;

                    PrimaryCTATitle = Localisation.Common_Continue;

                    CanContinue = true;
                    TapVideoVisible = true;
                    break;
                }

                // CanContinue is false so the button cannot be pressed while Connecting; OnFinish
                // would otherwise take the finishing path and leave the screen.
                case OnBoardingPracticeState.Connecting:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Connecting;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Connecting;

                    PrimaryCTATitle = Localisation.Common_Continue;

                    CanContinue = false;
                    TapVideoVisible = true;
                    break;
                }

                case OnBoardingPracticeState.Connected:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Connected;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Connected;
                    
                    PrimaryCTATitle = Localisation.Common_Continue;

                    CanContinue = true;
                    TapVideoVisible = false;
                    break;
                }
                
                // The button now reads as finishing; pressing it takes the finishing path in
                // OnFinish, which can show the too-few-points dialog.
                case OnBoardingPracticeState.Practice:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Practice;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Wait;

                    PrimaryCTATitle = Localisation.Take_Measurement_Button_Finish;

                    CanContinue = true;
                    TapVideoVisible = false;
                    break;
                }

                // Starting to move clears the feedback and grade from the previous result so they
                // do not show during the new attempt.
                case OnBoardingPracticeState.Practice_Moving:
                {
                    Title = Localisation.Take_Measurement_Title_Moving;
                    Body = string.Empty;
                    FeedbackBody = string.Empty;
                    FeedbackTitle = string.Empty;
                    Grade = PracticeGrade.None;
                    break;
                }

                case OnBoardingPracticeState.Practice_WaitingForRestartPosition:
                {
                    Title = Localisation.Take_Measurement_Title_Wait;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Wait;
                    break;
                }

                case OnBoardingPracticeState.Practice_WaitingForStartPosition:
                {
                    Title = Localisation.Take_Measurement_Title_Wait;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Wait;
                    break;
                }

                case OnBoardingPracticeState.Practice_WaitingToMove:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Move;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Move_First;
                    break;
                }

                case OnBoardingPracticeState.Practice_WaitingToRestart:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Move;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Move;
                    break;
                }

                case OnBoardingPracticeState.Error_NoBLE:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Error;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Error_No_BLE;
                    
                    PrimaryCTATitle = Localisation.Common_Try_Again;
                    
                    CanContinue = true;

                    ClearPracticeUI();
                    break;
                }

                // The denied text depends on the platform, matching the different permission
                // dialogs raised in OnBluetoothError.
                case OnBoardingPracticeState.Error_Denied:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Error;

                    Body = _deviceInfoService.IsAndroid()
                        ? Localisation.On_Boarding_Measurement_Practice_Body_Error_Permission_Android
                        : Localisation.On_Boarding_Measurement_Practice_Body_Error_Permission_iOS;

                    PrimaryCTATitle = Localisation.Common_Try_Again;
                    
                    CanContinue = true;

                    ClearPracticeUI();
                    break;
                }

                case OnBoardingPracticeState.Error_ConnectionFailed:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Error;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Error_Connection_Failed;
                    
                    PrimaryCTATitle = Localisation.Common_Try_Again;
                    
                    CanContinue = true;
                    
                    ClearPracticeUI();
                    break;
                }

                case OnBoardingPracticeState.Error_Disconnected:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Error;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Error_Disconnection;
                    PrimaryCTATitle = Localisation.Common_Try_Again;
                    
                    CanContinue = true;
                    
                    ClearPracticeUI();
                    break;
                }

                // Unlike other errors, the button here reads Continue: OnFinish has no retry case
                // for Error_NoModule, so pressing it leaves the practice step.
                case OnBoardingPracticeState.Error_NoModule:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Error;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Error_No_Module;
                    
                    PrimaryCTATitle = Localisation.Common_Continue;
                    
                    CanContinue = true;
                    
                    ClearPracticeUI();
                    break;
                }

                case OnBoardingPracticeState.Error_MeasurementStartFailed:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Error;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Error_Measurement_Start;
                    
                    PrimaryCTATitle = Localisation.Common_Try_Again;
                    
                    CanContinue = true;
                    
                    ClearPracticeUI();
                    break;
                }

                case OnBoardingPracticeState.Error_MeasurementError:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Error;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Error_Measurement;
                    
                    PrimaryCTATitle = Localisation.Common_Try_Again;
                    
                    CanContinue = true;
                    
                    ClearPracticeUI();
                    break;
                }

                // Done keeps the existing feedback and grade, since ClearPracticeUI is not called
                // here.
                case OnBoardingPracticeState.Done:
                {
                    Title = Localisation.On_Boarding_Measurement_Practice_Title_Completed;
                    Body = Localisation.On_Boarding_Measurement_Practice_Body_Finished;
                    PrimaryCTATitle = Localisation.Common_Continue;
                    
                    CanContinue = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Resets the feedback text, the practicing flag and the grade; used by intro and error
        /// states so results from an earlier attempt don't remain on screen.
        /// </summary>
        private void ClearPracticeUI()
        {
            FeedbackBody = string.Empty;
            FeedbackTitle = string.Empty;
            IsPracticing = false;
            Grade = PracticeGrade.None;
        }

        /// <summary>
        /// When opened from the help menu the screen just closes, and the skip setting and
        /// analytics are not written.
        /// </summary>
        protected override Task OnNextStage()
        {
            // Leave this OnBoardingFlow actions to the helpcloseaction if non-onboarding helpmenu transitions
            if (Parameter?.LaunchedFromHelpMenu == true)
            {
                return CloseCommand.ExecuteAsync();
            }

            // Written on every normal exit, so it is false when the user finished practice without
            // skipping.
            OnBoardingSettings.OnBoardingDidSkipPractice = _didSkip;

            AnalyticsService.Track(AnalyticsConstants.On_Boarding,
                (AnalyticsConstants.On_Boarding_Skipped_Practice, _didSkip.ToString())
            );
            
            return base.OnNextStage();
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public IMvxCommand OnSkipCommand => _onSkipCommand ??= new MvxAsyncCommand(OnSkip);
        private IMvxCommand _onSkipCommand;

        /// <summary>
        /// Skip always asks for confirmation, unlike OnFinish, which asks only when there are fewer
        /// than three qualifying points.
        /// </summary>
        private async Task OnSkip()
        {
            // Skipping is blocked when opened from the help menu or when no parameter was given,
            // as set in Initialize.
            if (!CanSkip)
            {
                return;
            }

            var cancelled = false;
            
            // Same text choice as in OnFinish: no-practice text when no result exists yet.
            var body = Localisation.On_Boarding_Measurement_Practice_Skip_Dialog_Body_Some_Practice;

            if (_lastMeasurementResult == null)
            {
                body = Localisation.On_Boarding_Measurement_Practice_Skip_Dialog_Body_No_Practice;
            }

            await _dialogService.ShowConfirmationCancelAsync(
                Localisation.On_Boarding_Measurement_Practice_Skip_Dialog_Title,
                body,
                Localisation.On_Boarding_Measurement_Practice_Skip_Dialog_Confirmation,
                Localisation.Common_Cancel,
                DialogIcon.None,
                null,
                () =>
                {
                    cancelled = true;
                    return Task.CompletedTask;
                });

            if (cancelled)
            {
                return;
            }

            // Set only after confirmation, so a cancelled dialog leaves the stored skip value
            // false.
            _didSkip = true;

            // Stops the device first, then moves on through OnNextStage rather than base.OnFinish.
            await KillPracticeMode();
            await OnNextStage();
        }

        /// <summary>
        /// Raised by the Bluetooth service after Connect succeeds; moves to Connected, where Update
        /// pauses the battery service and the user can start practice.
        /// </summary>
        private async void OnBluetootDeviceConnected(object sender, EventArgs e)
        {
            State = OnBoardingPracticeState.Connected;
            await Update();
        }

        /// <summary>
        /// Maps a Bluetooth failure to an error state and, where a title and message are set, a
        /// dialog. NoModule and Disconnected change state without a dialog, and a cancelled
        /// connection is ignored once the view is finishing.
        /// </summary>
        private async void OnBluetoothError(object sender, BLEFailEventArgs fail)
        {
            Logger.Singleton.Warn(nameof(OnBoardingMeasurementPracticeViewModel), $"BluetoothService returns fail of type {fail?.Reason} - {_hasFailed}");

            // While one failure is being handled, any later failure is dropped; Update for the
            // error state then runs KillPracticeMode, which clears the flag again.
            if (_hasFailed)
            {
                return;
            }

            var title = string.Empty;
            var message = string.Empty;
            var update = false;

            // Any reason without a case leaves update false, so State and the UI are untouched.
            switch (fail.Reason)
            {
                // A missing module shows no dialog, only the error screen.
                case BLEFail.NoModule:
                {
                    State = OnBoardingPracticeState.Error_NoModule;
                    update = true;
                    break;
                }

                // On Android the dialog speaks of location permission, on other platforms of
                // Bluetooth permission.
                case BLEFail.PermissionDenied:
                {
                    var isAndroid = _deviceInfoService.IsAndroid();
                    title = isAndroid
                        ? Localisation.Take_Measurement_Dialog_Location_Denied_Title
                        : Localisation.Take_Measurement_Dialog_Bluetooth_Denied_Title;

                    message = isAndroid
                        ? Localisation.Take_Measurement_Dialog_Location_Denied_Body
                        : Localisation.Take_Measurement_Dialog_Bluetooth_Denied_Body;

                    State = OnBoardingPracticeState.Error_Denied;
                    update = true;
                    break;
                }

                case BLEFail.NoBluetooth:
                {
                    title = Localisation.Take_Measurement_Dialog_Bluetooth_Off_Title;
                    message = Localisation.Take_Measurement_Dialog_Bluetooth_Off_Body;
                    State = OnBoardingPracticeState.Error_NoBLE;
                    update = true;
                    break;
                }

                case BLEFail.ConnectionLost:
                {
                    title = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Title;
                    message = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body;
                    State = OnBoardingPracticeState.Error_Disconnected;
                    update = true;
                    break;
                }

                case BLEFail.ConnectionFailed:
                {
                    if (fail.InnerException is not null)
                    {
                        Logger.Singleton.LogException(fail.InnerException);
                    }

                    title = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title;
                    message = string.Format(
                        Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body,
                        fail?.DeviceName,
                        fail?.InnerException?.Message);

                    State = OnBoardingPracticeState.Error_ConnectionFailed;
                    update = true;
                    break;
                }

                case BLEFail.ConnectionCancelled:
                {
                    Logger.Singleton.Warn(nameof(OnBoardingMeasurementPracticeViewModel), $"Connect to device {fail?.DeviceName} cancelled or timed out");
                    // A cancel caused by ViewDestroy calling KillPracticeMode is expected, so no
                    // dialog or error state follows it.
                    if (!_closeCancelled)
                    {
                        title = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title;
                        message = string.Format(
                            Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body,
                            fail?.DeviceName,
                            Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body_Suffix);

                        State = OnBoardingPracticeState.Error_ConnectionFailed;
                        update = true;
                    }
                    break;
                }

                case BLEFail.Disconnected:
                {
                    // A disconnect reported while still Connecting is ignored, so the connection
                    // attempt can report its own result.
                    if (State != OnBoardingPracticeState.Connecting)
                    {
                        State = OnBoardingPracticeState.Error_Disconnected;
                        update = true;
                    }
                    break;
                }
            }

            // Marks the failure as handled before the dialog is awaited, so failures arriving
            // while the dialog is open are dropped.
            if (update && !_hasFailed)
            {
                _hasFailed = true;
            }

            // Both strings must be non-empty; NoModule, Disconnected and an ignored cancel leave
            // them empty and show nothing.
            if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(message))
            {
                await _dialogService.ShowOkAsync(title, message);
            }

            // Update runs after the user closes the dialog, so the error screen's teardown happens
            // after that point.
            if (update)
            {
                await Update();
            }
        }

        /// <summary>
        /// Starts the controller in Draw3D mode; on success it switches to the points path and
        /// waits for the start position, otherwise it moves to the start-failed error. Both
        /// branches end in one Update to show the new state.
        /// </summary>
        private async Task StartMeasuring()
        {
            // HACK WARNING: This is specifically the only way we can currently lock the SDK to
            // only return target type.
            if (await this._measurementController.Start(MeasurementMode.Draw3D))
            {
                // Set after Start returns true, so the path type is applied to a running
                // measurement.
                _measurementController.SetPathType(BravodexPath.BravodexPathType.PointsPath);
                State = OnBoardingPracticeState.Practice_WaitingForStartPosition;
            }
            else
            {
                State = OnBoardingPracticeState.Error_MeasurementStartFailed;
            }

            await Update();
        }

        /// <summary>
        /// Returns the controller's stop task so KillPracticeMode can await it before cancelling
        /// Bluetooth.
        /// </summary>
        private Task StopMeasuring()
        {
            return _measurementController?.Stop();
        }

        /// <summary>
        /// A new timer starts at zero progress with the full duration remaining.
        /// </summary>
        private void OnMeasurementTimerStart(object sender, EventArgs args)
        {
            TimerProgress = 0;
            TimerRemaining = TimerDurations.TotalDuration;
            TimerInProgress = true;
        }

        /// <summary>
        /// Progress is taken from the controller at the end; TimerInProgress false stops the
        /// countdown display.
        /// </summary>
        private void OnMeasurementTimerEnd(object sender, MeasurementControllerTimerDidEndEventArgs args)
        {
            TimerProgress = args.Progress;
            TimerInProgress = false;
        }

        /// <summary>
        /// A pause uses the same event data as the end and also stops the countdown, keeping the
        /// progress reached.
        /// </summary>
        private void OnMeasurementTimerPause(object sender, MeasurementControllerTimerDidEndEventArgs args)
        {
            TimerProgress = args.Progress;
            TimerInProgress = false;
        }

        /// <summary>
        /// On resume the remaining time comes from the controller, not from a local countdown.
        /// </summary>
        private void OnMeasurementTimerResume(object sender, MeasurementControllerTimerDidResumeEventArgs args)
        {
            TimerRemaining = args.TotalRemaining;
            TimerInProgress = true;
        }

        /// <summary>
        /// Stores the timer colour used later for grading, and for Yellow and Red replaces the body
        /// with a movement warning; other colours leave the body as it is.
        /// </summary>
        private void OnMeasurementTimerStateChange(object sender, MeasurementTimerState state)
        {
            TimerState = state;

            switch (TimerState)
            {
                case MeasurementTimerState.Yellow:
                    Body = Localisation.On_Boarding_Measurement_Practice_Movement_Yellow;
                    break;
                case MeasurementTimerState.Red:
                    Body = Localisation.On_Boarding_Measurement_Practice_Movement_Red;
                    break;
            }
        }
        
        /// <summary>
        /// Grades a finished practice measurement. With no warnings for the last point the grade
        /// follows the timer colour. Otherwise error-level warnings are checked first and then
        /// warning-level ones, and the first matching kind, in the order time, speed, rotation,
        /// impact, dithering, picks the feedback text.
        /// </summary>
        private void OnMeasurementResult(object sender, MeasurementControllerResult e)
        {
            // A result lets the user press the primary button again.
            CanContinue = true;
            
            // Stored even when null, which OnFinish and OnSkip read as no practice done.
            _lastMeasurementResult = e?.Result;
            
            var lastPoint = e?.Result?.Result?.Points?.LastOrDefault();

            if (lastPoint is not null)
            {
                // Only warnings whose PointID matches the last point count; warnings on earlier
                // points are ignored.
                _lastWarnings = e?.Result?.Warnings?.Where(x => x.PointID == lastPoint.ID).ToList();
            }

            // No warnings: Green gives Perfect, Yellow gives Ok, Red or Dead give Bad; any other
            // timer state leaves the feedback and grade unchanged.
            if (_lastWarnings is null || _lastWarnings.Count == 0)
            {
                switch (TimerState)
                {
                    case MeasurementTimerState.Green:
                        FeedbackTitle = Localisation.On_Boarding_Measurement_Practice_Feedback_Title_Good;
                        FeedbackBody = Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Good;
                        Grade = PracticeGrade.Perfect;
                        break;

                    case MeasurementTimerState.Yellow:
                        FeedbackTitle = Localisation.On_Boarding_Measurement_Practice_Feedback_Title_Ok;
                        FeedbackBody = Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Time_Ok;
                        Grade = PracticeGrade.Ok;
                        break;

                    case MeasurementTimerState.Red:
                    case MeasurementTimerState.Dead:
                        FeedbackTitle = Localisation.On_Boarding_Measurement_Practice_Feedback_Title_Bad;
                        FeedbackBody = Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Time_Bad;
                        Grade = PracticeGrade.Bad;
                        break;
                }
                
                return;
            }

            // Error-level warnings are graded as Bad and warning-level ones as Ok; other levels
            // are not used.
            var errorWarnings = _lastWarnings?.Where(x => x.Level == BravodexWarning.WarningLevel.Error).ToList();
            var infoWarnings = _lastWarnings?.Where(x => x.Level == BravodexWarning.WarningLevel.Warning).ToList();

            // True while the matched warning came from the error list; it chooses the Bad or Ok
            // title and body variants.
            var type = true;

            var time = false;
            var speed = false;
            var impact = false;
            var dithering = false;
            var rotation = false;

            // Sets a flag for each tracked warning kind in the list; warning types without a case
            // are ignored and set nothing.
            void ParseWarnings(List<BravodexWarning> list)
            {
                foreach (var warning in list)
                {
                    switch (warning.WarningType)
                    {
                        case BravodexWarning.BravodexWarningType.Time:
                            time = true;
                            break;

                        case BravodexWarning.BravodexWarningType.CrashImpact:
                            impact = true;
                            break;

                        case BravodexWarning.BravodexWarningType.DitheringHorizontal:
                        case BravodexWarning.BravodexWarningType.DitheringOther:
                            dithering = true;
                            break;

                        case BravodexWarning.BravodexWarningType.LowSpeed:
                            speed = true;
                            break;

                        case BravodexWarning.BravodexWarningType.RotationTooFast:
                        case BravodexWarning.BravodexWarningType.UnexpectedRotation:
                        case BravodexWarning.BravodexWarningType.ExcessBodyYaw:
                            rotation = true;
                            break;
                    }
                }
            }

            ParseWarnings(errorWarnings);
            // If no error warning had a tracked type, the warning-level list is read instead and
            // the result is graded as Ok rather than Bad.
            if (!time && !speed && !impact && !dithering && !rotation)
            {
                // Immediately display info warning if none of the error warnings were set
                type = false;
                ParseWarnings(infoWarnings);
            }

            // Warnings exist but none has a tracked type, so the result is graded as Perfect.
            if (!time && !speed && !impact && !dithering && !rotation)
            {
                FeedbackTitle = Localisation.On_Boarding_Measurement_Practice_Feedback_Title_Good;
                FeedbackBody = Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Good;
                Grade = PracticeGrade.Perfect;
                return;
            }

            // Default title and grade by level; the time branch below may replace them.
            FeedbackTitle = type
                ? Localisation.On_Boarding_Measurement_Practice_Feedback_Title_Bad
                : Localisation.On_Boarding_Measurement_Practice_Feedback_Title_Ok;

            Grade = type ? PracticeGrade.Bad : PracticeGrade.Ok;

            // A time warning is graded by the timer colour, not by its level. Example: an
            // error-level time warning with the timer still Yellow gives the Ok title and Ok
            // grade.
            if (time)
            {
                if (TimerState == MeasurementTimerState.Red || TimerState == MeasurementTimerState.Dead)
                {
                    FeedbackTitle = Localisation.On_Boarding_Measurement_Practice_Feedback_Title_Bad;
                    FeedbackBody = Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Time_Bad;
                    Grade = PracticeGrade.Bad;
                }
                else
                {
                    FeedbackTitle = Localisation.On_Boarding_Measurement_Practice_Feedback_Title_Ok;
                    FeedbackBody = Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Time_Ok;
                    Grade = PracticeGrade.Ok;
                }
            }
            else if (speed)
            {
                // Speed wins over rotation, impact and dithering when several flags are set; only
                // the body changes, as the title and grade are already set.
                FeedbackBody = type
                    ? Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Speed_Bad
                    : Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Speed_Ok;
            }
            else if (rotation)
            {
                FeedbackBody = type
                    ? Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Rotation_Bad
                    : Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Rotation_Ok;
            }
            else if (impact)
            {
                FeedbackBody = type
                    ? Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Impact_Bad
                    : Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Impact_Ok;
            }
            else if (dithering)
            {
                FeedbackBody = type
                    ? Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Dither_Bad
                    : Localisation.On_Boarding_Measurement_Practice_Feedback_Body_Dither_Ok;
            }
        }

        /// <summary>
        /// Maps each status from the measurement controller to a practice sub-state and refreshes
        /// the text; other statuses only update MoasureEvent.
        /// </summary>
        private async void OnMeasurementEvent(object sender, BravodexEventArgs e)
        {
            MoasureEvent = e;

            switch (e.Status)
            {
                case StatusFlag.Waiting_to_start_moving:
                {
                    State = OnBoardingPracticeState.Practice_WaitingToMove;
                    await Update();
                    break;
                }
                case StatusFlag.Waiting_to_restart_moving:
                {
                    State = OnBoardingPracticeState.Practice_WaitingToRestart;
                    await Update();
                    break;
                }
                case StatusFlag.Waiting_for_valid_first_location:
                {
                    State = OnBoardingPracticeState.Practice_WaitingForStartPosition;
                    await Update();
                    break;
                }
                // The same status becomes one of two states: stationary means waiting to restart,
                // otherwise the user is shown as moving.
                case StatusFlag.Waiting_for_valid_pause_location:
                {
                    if (e.Stationary)
                    {
                        State = OnBoardingPracticeState.Practice_WaitingForRestartPosition;
                    }
                    else
                    {
                        State = OnBoardingPracticeState.Practice_Moving;
                    }

                    await Update();
                    break;
                }
            }
        }

        /// <summary>
        /// Shows a dialog for the measurement error, then moves to the measurement-error state.
        /// That state has no Update case, so the measurement is not stopped here; Try Again in
        /// OnFinish restarts from Connecting.
        /// </summary>
        private async void OnMeasurementError(object sender, UnhandledExceptionEventArgs e)
        {
            // Missing samples and corrupt data get the unsupported-MTU dialog; every other
            // exception gets the general error dialog.
            if (e.ExceptionObject is MissingSamplesException || e.ExceptionObject is CorruptDataException)
            {
                await _dialogService.ShowOkAsync(
                    Localisation.Take_Measurement_Dialog_Bluetooth_MTU_Unsupported_Title,
                    Localisation.Take_Measurement_Dialog_Bluetooth_MTU_Unsupported_Body
                );
            }
            else
            {
                await _dialogService.ShowOkAsync(
                    Localisation.Measurement_Unexpected_Error_Dialog_Title,
                    Localisation.Measurement_Unexpected_Error_Dialog_Body
                );
            }

            // Set only after the user closes the dialog, so the error screen appears after that
            // point.
            State = OnBoardingPracticeState.Error_MeasurementError;

            await Update();
        }
    }
}
