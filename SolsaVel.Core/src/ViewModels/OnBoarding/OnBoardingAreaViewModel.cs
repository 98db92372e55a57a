/*
 * Runs a four-stage tutorial on a Skia canvas in which the user turns a drawn example into an area
 * twice. OnFinish moves Intro to Join and JoinDone to LastLeg. The toggle command moves Join to
 * JoinDone and LastLeg to LastLegDone, but only once the renderer reports area mode. In every
 * stage change CanContinue and AreaButtonEnabled are set opposite to each other, so at each step
 * either continue or the area button is offered. The body text moves through strings A to E in
 * step with the stages.
 */
#region Usings

using System.Threading.Tasks;

using SolsaVel.Core.Services;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.OnBoardingTutorials;
using SolsaVel.Core.Strings;

using MvvmCross.Commands;
using MvvmCross.Navigation;

#endregion

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingAreaViewModel : BaseOnBoardingSkiaViewModel
    {
        #region Properties

        protected override string AnalyticsPageClosedId => $"OnBoardingAreaViewModel";

        private OnBoardingAreaStage _stage;

        public OnBoardingAreaStage Stage
        {
            get => _stage;
            set => SetProperty(ref _stage, value);
        }

        private string _bodyText;

        public string BodyText
        {
            get => _bodyText;
            set => SetProperty(ref _bodyText, value);
        }

        private bool _areaButtonEnabled;

        public bool AreaButtonEnabled
        {
            get => _areaButtonEnabled;
            set => SetProperty(ref _areaButtonEnabled, value);
        }

        private IMvxCommand _toggleAreaCommand;

        public IMvxCommand ToggleAreaCommand =>
            _toggleAreaCommand ?? (_toggleAreaCommand = new MvxAsyncCommand(OnToggleAreaCommand));

        /// <summary>
        /// The as cast makes this null when the base renderer is not an OnBoardingAreaSkiaRenderer.
        /// </summary>
        private OnBoardingAreaSkiaRenderer AreaRenderer => Renderer as OnBoardingAreaSkiaRenderer;
        #endregion

        #region Constructors

        public OnBoardingAreaViewModel(IAccountService accountService, IAppStartupService appStartupService,
            IMvxNavigationService navigationService)
            : base(accountService, appStartupService, navigationService)
        {
        }

        #endregion

        #region Methods

        public override Task Initialize()
        {
            // Initialize sets the Intro state without touching the renderer; the parameterless
            // Reset repeats these steps and also puts the renderer back on the join example.
            Stage = OnBoardingAreaStage.Intro;
            CanContinue = true;
            AreaButtonEnabled = false;
            BodyText = Localisation.On_Boarding_Area_Body_A;
            return base.Initialize();
        }

        protected override void Reset(int width, int height)
        {
            base.Reset(width, height);
            // After the base reset, the scene is rotated by 1.0 radian about SKPoint.Empty each
            // time this reset runs.
            SkiaScene.RotateByRadiansDelta(SkiaSharp.SKPoint.Empty, 1.0f);
        }

        protected override BaseOnBoardingSkiaRenderer GetRenderer(SkiaLib.Themeing.SkiaTheme theme)
        {
            return new OnBoardingAreaSkiaRenderer(theme);
        }

        #endregion

        #region Overrides

        protected override void Reset()
        {
            base.Reset();
            Stage = OnBoardingAreaStage.Intro;
            CanContinue = true;
            AreaButtonEnabled = false;
            // The renderer goes back to the first example, so a restarted tutorial shows the
            // drawing that the Join stage expects.
            AreaRenderer.SetToJoinExample();
            BodyText = Localisation.On_Boarding_Area_Body_A;
        }

        #endregion

        #region Commands

        private async Task OnToggleAreaCommand()
        {
            // Taps that arrive while a toggle is still running are dropped, so a second
            // SetAreaMode cannot start on top of the first.
            if (IsBusy)
                return;
            IsBusy = true;
            // The renderer change runs on a background task; Redraw is raised only after it
            // finishes, so the view draws the new state.
            await Task.Run(() => AreaRenderer.SetAreaMode());
            await RaisePropertyChanged(() => Redraw);
            IsBusy = false;
            // A stage advances only once the renderer reports area mode; in any stage other than
            // Join or LastLeg the toggle just redraws.
            if (AreaRenderer.HasAreaMode())
                switch (Stage)
                {
                    case OnBoardingAreaStage.Join:
                        BodyText = Localisation.On_Boarding_Area_Body_C;
                        Stage = OnBoardingAreaStage.JoinDone;
                        AreaButtonEnabled = false;
                        // Continue is re-enabled here, and the next OnFinish loads the last-leg
                        // example.
                        CanContinue = true;
                        break;
                    case OnBoardingAreaStage.LastLeg:
                        BodyText = Localisation.On_Boarding_Area_Body_E;
                        Stage = OnBoardingAreaStage.LastLegDone;
                        AreaButtonEnabled = false;
                        CanContinue = true;
                        break;
                }
        }

        protected override async Task OnFinish()
        {
            switch (Stage)
            {
                case OnBoardingAreaStage.Intro:
                    CanContinue = false;
                    BodyText = Localisation.On_Boarding_Area_Body_B;
                    Stage = OnBoardingAreaStage.Join;
                    AreaButtonEnabled = true;
                    break;
                case OnBoardingAreaStage.JoinDone:
                    CanContinue = false;
                    BodyText = Localisation.On_Boarding_Area_Body_D;
                    Stage = OnBoardingAreaStage.LastLeg;
                    // The last-leg example is loaded and its redraw awaited before the area button
                    // is enabled again.
                    AreaRenderer.SetToLastLegExample();
                    await RaisePropertyChanged(() => Redraw);
                    AreaButtonEnabled = true;
                    break;
                case OnBoardingAreaStage.LastLegDone:
                // LastLegDone and any stage not listed, including Join and LastLeg, end the page
                // through the base OnFinish.
                default:
                    await base.OnFinish();
                    break;
            }
        }

        #endregion
    }
}
