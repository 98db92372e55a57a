/*
 * Walks the user through an eight-stage measurement guide in which the title, body, tip video and
 * a demo of the measurement timer bars all follow the stage. Setting Stage always runs SetStageUI,
 * so OnFinish only steps the enum forward; the last stage sets _finished and hands over to the
 * base OnFinish. A System.Timers.Timer drives the demo from Green through Yellow and Red to Dead,
 * using the measurement controller's durations, and passes each state to the audio service. The
 * demo starts in TimerBars_C and continues through TimerBars_D. It stops on Placement_A or when
 * the view disappears, and restarts when the view reappears on either of those two stages.
 */
#region Usings

using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using SolsaVel.Core.Audio;

using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;

using BravaFen;

using MvvmCross.Navigation;

#endregion

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingMeasurementGuideViewModel : BaseOnBoardingViewModel
    {
        /// <summary>
        /// OnFinish advances through these stages in declaration order, but the flow is written
        /// case by case there, so adding a member also needs a new case.
        /// </summary>
        public enum OnBoardingMeasurementStage
        {
            Intro,
            TimerBars_A,
            TimerBars_B,
            TimerBars_C,
            TimerBars_D,
            Placement_A,
            Placement_B,
            Placement_C
        }

        private readonly IMeasurementController _measurementController;
        private readonly IAudioControlService _audioController;

        /// <summary>
        /// Set when OnFinish passes the last stage. It stops ViewAppeared from restarting the
        /// timer, and the next ViewDisappeared clears it and resets the guide to Intro.
        /// </summary>
        private bool _finished;

        #region Propeties

        /// <summary>
        /// The id includes the current stage, for example
        /// OnBoardingMeasurementGuideViewModel_TimerBars_C, so analytics records which stage was
        /// showing when the page closed.
        /// </summary>
        protected override string AnalyticsPageClosedId => $"{nameof(OnBoardingMeasurementGuideViewModel)}_{Stage}";

        /// <summary>
        /// Null whenever no demo is running; only StartMeasurementTimer and StopMeasurementTimer
        /// create or clear it.
        /// </summary>
        private Timer _measurementTimer;
        private MeasurementTimerState _timerState;
        public MeasurementTimerState TimerState
        {
            get => _timerState;
            set => SetProperty(ref _timerState, value);
        }

        /// <summary>
        /// SetTimerState sets this to a waiting status when entering Red and clears it for every
        /// other state.
        /// </summary>
        protected BravodexEventArgs _timerArgs;
        public BravodexEventArgs TimerArgs
        {
            get => _timerArgs;
            set => SetProperty(ref _timerArgs, value);
        }

        private OnBoardingSettings.Stage _video;
        public OnBoardingSettings.Stage Video
        {
            get => _video;
            // The setter also raises VideoVisible and ExtraContent, because both are computed from
            // Video and would not refresh otherwise.
            set
            {
                SetProperty(ref _video, value);
                RaisePropertyChanged(() => VideoVisible);
                RaisePropertyChanged(() => ExtraContent);
            }
        }

        public bool VideoVisible => Video != OnBoardingSettings.Stage.None;

        private bool _canSkip = true;
        public bool CanSkip
        {
            get => _canSkip;
            set => SetProperty(ref _canSkip, value);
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

        private string _primaryCTATitle;
        public string PrimaryCTATitle
        {
            get => _primaryCTATitle;
            set => SetProperty(ref _primaryCTATitle, value);
        }

        private OnBoardingMeasurementStage _stage;
        public OnBoardingMeasurementStage Stage
        {
            get => _stage;
            set
            {
                // SetStageUI runs on every set, even when the value is unchanged, so assigning
                // Stage re-applies the texts, the video and the timer side effects.
                SetProperty(ref _stage, value);
                SetStageUI();
            }
        }

        /// <summary>
        /// Read from the controller on each access, so each timer phase uses the durations that are
        /// current when that phase starts.
        /// </summary>
        public MeasurementTimerDurations TimerDurations => _measurementController.Durations;

        private bool _timerInProgress;
        public bool TimerInProgress
        {
            get => _timerInProgress;
            set => SetProperty(ref _timerInProgress, value);
        }

        private bool _timersVisible;
        public bool TimersVisible
        {
            get => _timersVisible;
            set
            {
                // Also raises ExtraContent, which is computed from TimersVisible and VideoVisible.
                SetProperty(ref _timersVisible, value);
                RaisePropertyChanged(() => ExtraContent);
            }
        }

        public bool ExtraContent => TimersVisible || VideoVisible;
        #endregion

        #region Constructors

        public OnBoardingMeasurementGuideViewModel(IMeasurementController measurementController,
        IAudioControlService audioControlService,
        IAccountService accountService,
        IAppStartupService appStartupService,
        IMvxNavigationService navigationService
        )
            : base(accountService, appStartupService, navigationService)
        {
            _measurementController = measurementController;
            _audioController = audioControlService;
        }

        #endregion

        #region Overrides

        public override Task Initialize()
        {
            // Setting Stage to Intro in Reset also fills Title, Body and PrimaryCTATitle through
            // SetStageUI; nothing else in this class sets them first.
            Reset();
            return base.Initialize();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // The demo timer, timer visibility and audio loops stop whenever the view disappears;
            // ViewAppeared restarts the demo on TimerBars_C or TimerBars_D.
            StopMeasurementTimer();
            if(_finished)
            {
                _finished = false;
                // Once the guide has been finished, the next appearance starts again from Intro.
                Reset();
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if(!_finished)
            {
                // Only these two stages show the running timer; the restart begins again at Green
                // rather than resuming the earlier phase.
                if (Stage == OnBoardingMeasurementStage.TimerBars_C || Stage == OnBoardingMeasurementStage.TimerBars_D)
                {
                    StartMeasurementTimer();
                }
            }
            
        }


        private void Reset()
        {
            // Stage is set first. SetStageUI's Intro case leaves Video and the timer untouched, so
            // the next lines clear them.
            Stage = OnBoardingMeasurementStage.Intro;
            Video = OnBoardingSettings.Stage.None;
            TimerInProgress = false;
            TimersVisible = false;
            TimerState = MeasurementTimerState.Green;
        }

        private void SetStageUI()
        {
            switch (Stage)
            {
                case OnBoardingMeasurementStage.Intro:
                    Title = Localisation.On_Boarding_Measurement_Guide_Title_Intro;
                    Body = Localisation.On_Boarding_Measurement_Guide_Body_Intro;
                    PrimaryCTATitle = Localisation.Common_Continue;
                    break;

                case OnBoardingMeasurementStage.TimerBars_A:
                    Title = Localisation.On_Boarding_Measurement_Guide_Title_Speed;
                    Body = Localisation.On_Boarding_Measurement_Guide_Body_Speed_A;
                    PrimaryCTATitle = Localisation.Common_Continue;
                    // TimerBars_B does not change Video, so this accuracy video stays on screen
                    // through B until C clears it.
                    Video = OnBoardingSettings.Stage.TipVideo_Accuracy;
                    break;

                case OnBoardingMeasurementStage.TimerBars_B:
                    Title = Localisation.On_Boarding_Measurement_Guide_Title_Speed;
                    Body = Localisation.On_Boarding_Measurement_Guide_Body_Speed_B;
                    PrimaryCTATitle = Localisation.Common_Continue;
                    break;
                
                case OnBoardingMeasurementStage.TimerBars_C:
                    Title = Localisation.On_Boarding_Measurement_Guide_Title_Speed;
                    Body = Localisation.On_Boarding_Measurement_Guide_Body_Speed_C;
                    PrimaryCTATitle = Localisation.Common_Continue;
                    Video = OnBoardingSettings.Stage.None;
                    // Starting the timer sets TimersVisible to true, so ExtraContent stays true
                    // after the video was cleared on the line above.
                    StartMeasurementTimer();
                    break;
                
                case OnBoardingMeasurementStage.TimerBars_D:
                    Title = Localisation.On_Boarding_Measurement_Guide_Title_Speed;
                    Body = Localisation.On_Boarding_Measurement_Guide_Body_Speed_D;
                    PrimaryCTATitle = Localisation.Common_Continue;
                    // The timer started in TimerBars_C is left running into this stage.
                    break;

                case OnBoardingMeasurementStage.Placement_A:
                    Title = Localisation.On_Boarding_Measurement_Guide_Title_Placement;
                    Body = Localisation.On_Boarding_Measurement_Guide_Body_Placement;
                    PrimaryCTATitle = Localisation.Common_Continue;
                    // Stopping the timer hides it; Video has been None since TimerBars_C, so
                    // ExtraContent becomes false for this stage.
                    StopMeasurementTimer();
                    break;

                case OnBoardingMeasurementStage.Placement_B:
                    Title = Localisation.On_Boarding_Measurement_Guide_Title_LetGo;
                    Body = Localisation.On_Boarding_Measurement_Guide_Body_LetGo;
                    PrimaryCTATitle = Localisation.Common_Continue;
                     Video = OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Intro;
                    break;

                case OnBoardingMeasurementStage.Placement_C:
                    Title = Localisation.On_Boarding_Measurement_Guide_Title_Impacts;
                    Body = Localisation.On_Boarding_Measurement_Guide_Body_Impacts;
                    PrimaryCTATitle = Localisation.Common_Continue;
                    Video = OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Gently;
                    break;

                // Reached only for values outside the listed members, since every member has its
                // own case.
                default:
                    return;
            }
        }

        protected override Task OnFinish()
        {

            // Each press moves one stage forward and stays on the page; only Placement_C, or a
            // value not listed, reaches the default case.
            switch (Stage)
            {
                case OnBoardingMeasurementStage.Intro:
                    Stage = OnBoardingMeasurementStage.TimerBars_A;
                    break;

                case OnBoardingMeasurementStage.TimerBars_A:
                    Stage = OnBoardingMeasurementStage.TimerBars_B;
                    break;

                case OnBoardingMeasurementStage.TimerBars_B:
                    Stage = OnBoardingMeasurementStage.TimerBars_C;
                    break;

                case OnBoardingMeasurementStage.TimerBars_C:
                    Stage = OnBoardingMeasurementStage.TimerBars_D;
                    break;

                case OnBoardingMeasurementStage.TimerBars_D:
                    Stage = OnBoardingMeasurementStage.Placement_A;
                    break;

                case OnBoardingMeasurementStage.Placement_A:
                    Stage = OnBoardingMeasurementStage.Placement_B;
                    break;

                case OnBoardingMeasurementStage.Placement_B:
                    Stage = OnBoardingMeasurementStage.Placement_C;
                    break;

                default:
                    // The flag is set before the base finish runs, so the next ViewDisappeared
                    // resets the guide.
                    _finished = true;
                    return base.OnFinish();
            }
            return Task.CompletedTask;

        }

        private void StartMeasurementTimer()
        {
            // Any earlier timer is cleared first, so this class holds at most one timer and one
            // Elapsed handler at a time.
            StopMeasurementTimer();
            _measurementTimer = new Timer();
            _measurementTimer.Interval = TimerDurations.GreenDuration.TotalMilliseconds;
            _measurementTimer.Elapsed += OnMeasurementTimerElapsed;
            // With AutoReset off, the timer fires once per phase; OnMeasurementTimerElapsed sets
            // the next interval and starts the timer again.
            _measurementTimer.AutoReset = false;
            _measurementTimer.Start();

            TimerInProgress = true;
            TimersVisible = true;
            // Starting at Green also sends that state to the audio service and clears TimerArgs.
            SetTimerState(MeasurementTimerState.Green);
        }

        private void StopMeasurementTimer()
        {
            if (_measurementTimer != null)
            {
                // The handler is removed, then the timer is stopped and disposed and the field
                // cleared, so the next start builds a fresh timer.
                _measurementTimer.Elapsed -= OnMeasurementTimerElapsed;
                _measurementTimer.Stop();
                _measurementTimer.Dispose();
                _measurementTimer = null;
            }

            // These steps run even when no timer existed, so calling this method always hides the
            // timers and stops the audio loops.
            TimerInProgress = false;
            TimersVisible = false;
            _audioController?.StopLoops();
        }

        /// <summary>
        /// Without a SynchronizingObject, System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so these state changes are raised off the UI thread. For example, with durations
        /// of 3 s, 2 s and 1 s, Yellow begins at 3 s, Red at 5 s and Dead at 6 s.
        /// </summary>
        private void OnMeasurementTimerElapsed(object sender, ElapsedEventArgs e)
        {
            switch (TimerState)
            {
                case MeasurementTimerState.Green:
                    _measurementTimer.Interval = TimerDurations.YellowDuration.TotalMilliseconds;
                    _measurementTimer.Start();

                    SetTimerState(MeasurementTimerState.Yellow);
                    break;

                case MeasurementTimerState.Yellow:
                    _measurementTimer.Interval = TimerDurations.RedDuration.TotalMilliseconds;
                    _measurementTimer.Start();

                    SetTimerState(MeasurementTimerState.Red);
                    break;

                // Red does not restart the timer, so Dead is the last phase until
                // StartMeasurementTimer runs again.
                case MeasurementTimerState.Red:
                    SetTimerState(MeasurementTimerState.Dead);
                    break;
            }
        }

        private void SetTimerState(MeasurementTimerState newState)
        {
            TimerState = newState;
            _audioController?.Update(TimerState);
            if (TimerState == MeasurementTimerState.Red)
            {
                // Built only for Red and passed to the audio service along with two zero values.
                TimerArgs = new BravodexEventArgs() { Stationary = false, Status = StatusFlag.Waiting_for_valid_pause_location };
                _audioController?.Update(TimerArgs, 0, 0);
            }
            else
            {
                TimerArgs = null;
            }

            if (TimerState == MeasurementTimerState.Dead)
            {
                // Dead stops the audio loops but leaves the timers visible until
                // StopMeasurementTimer runs.
                _audioController?.StopLoops();
            }
        }
        #endregion
    }
}
