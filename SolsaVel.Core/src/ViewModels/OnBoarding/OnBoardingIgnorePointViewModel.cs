/*
 * Runs a two-phase tutorial on a Skia canvas about ignoring points. In the intro phase canvas taps
 * are off and continue is allowed. The first OnFinish switches to the second body text, turns taps
 * on through IntroComplete and blocks continue. The toggle command then flips the renderer's
 * current point, redraws, and reopens continue once the renderer reports the exercise complete;
 * after that, OnFinish passes to the base class.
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
    public class OnBoardingIgnorePointViewModel : BaseOnBoardingSkiaViewModel
    {

        #region Properties

        protected override string AnalyticsPageClosedId => $"OnBoardingIgnorePointViewModel";

        /// <summary>
        /// Canvas taps follow the phase, so points can be toggled by tapping only after the first
        /// continue press.
        /// </summary>
        public override bool TapEnabled => IntroComplete;

        private bool _introComplete;

        public bool IntroComplete
        {
            get => _introComplete;
            set => SetProperty(ref _introComplete, value);
        }

        private string _bodyText;

        public string BodyText
        {
            get => _bodyText;
            set => SetProperty(ref _bodyText, value);
        }

        private IMvxCommand _toggleIgnorePointCommand;
        public IMvxCommand ToggleIgnorePointCommand =>
            _toggleIgnorePointCommand ?? (_toggleIgnorePointCommand = new MvxAsyncCommand(OnToggleIgnorePointCommand));
        #endregion

        #region Constructors

        public OnBoardingIgnorePointViewModel(IAccountService accountService, IAppStartupService appStartupService,
            IMvxNavigationService navigationService
        )
            : base(accountService, appStartupService, navigationService)
        {
        }

        #endregion

        #region Methods

        protected override BaseOnBoardingSkiaRenderer GetRenderer(SkiaLib.Themeing.SkiaTheme theme)
        {
            return new OnBoardingIgnorePointSkiaRenderer(theme);
        }

        public override Task Initialize()
        {
            CanContinue = true;
            BodyText = Localisation.On_Boarding_Ignore_Points_Body_A;
            return base.Initialize();
        }

        protected override void Reset(int width, int height)
        {
            base.Reset(width, height);
            // After the base reset, the scene is rotated by -0.34906584 radians about
            // SKPoint.Empty each time this reset runs.
            SkiaScene.RotateByRadiansDelta(SkiaSharp.SKPoint.Empty, -0.34906584f);
        }

        protected async Task OnToggleIgnorePointCommand()
        {
            // Toggles are ignored while one is running, so ToggleCurrentPoint is not started again
            // before the earlier call returns.
            if (IsBusy)
                return;
            IsBusy = true;
            var renderer = Renderer as OnBoardingIgnorePointSkiaRenderer;
            await Task.Run(() => renderer.ToggleCurrentPoint());

            // SelectedPoint and Redraw are raised only after the background toggle finishes, so
            // bindings read the updated renderer state.
            await RaisePropertyChanged(() => SelectedPoint);
            await RaisePropertyChanged(() => Redraw);
            IsBusy = false;
            // Before the intro is complete, continue stays open whatever the renderer says;
            // afterwards it depends only on IsComplete.
            CanContinue = renderer.IsComplete() || !IntroComplete;
        }

        #endregion

        #region Commands

        #endregion

        #region Overrides

        protected override void Reset()
        {
            base.Reset();
            IntroComplete = false;
            CanContinue = true;
            BodyText = Localisation.On_Boarding_Ignore_Points_Body_A;
        }

        protected override Task OnFinish()
        {
            // The first press only changes phase and returns without leaving the page; the base
            // finish runs from the second press on.
            if (!IntroComplete)
            {
                IntroComplete = true;
                CanContinue = false;
                BodyText = Localisation.On_Boarding_Ignore_Points_Body_B;
                return Task.CompletedTask;
            }
            return base.OnFinish();
        }

        #endregion

    }
}
