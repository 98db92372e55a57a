/*
 * Lets the user choose how long the timer bar runs, writing each choice straight into the
 * measurement mode settings. Each choice command sets both the selection shown and the stored
 * duration. Appearing sets the button text and replays the command that matches the stored
 * duration. Finishing continues onboarding, pops back to the device list, or closes, depending on
 * Context.
 */
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.OnBoarding;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingTimerBarViewModel : BaseOnBoardingViewModel
    {
        private readonly ITutorialService _tutorialService;
        private readonly IBrowserService _browserService;

        private string _buttonTitle;
        private TimerBarLengthChoiceEnum _selectedChoice;

        protected override string AnalyticsPageClosedId => "OnBoardingTimerBarViewModel";
        /// <summary>
        /// Read in ViewAppearing and OnFinish to choose the button text and the finishing route.
        /// </summary>
        public Context Context { get; set; }
        public string ButtonTitle { get => _buttonTitle; set => SetProperty(ref _buttonTitle, value); }
        public TimerBarLengthChoiceEnum SelectedChoice
        {
            get => _selectedChoice;
            // Raises the change on every set, even for an unchanged value, so re-selecting the
            // current choice still notifies the view.
            set { _selectedChoice = value; RaisePropertyChanged(nameof(SelectedChoice)); }
        }

        private IMvxCommand _helpCommand;
        public IMvxCommand HelpCommand =>
            _helpCommand ?? (_helpCommand = new MvxAsyncCommand(OnHelp));

        private IMvxCommand _highAccuracyCommand;
        public IMvxCommand HighAccuracyCommand =>
            _highAccuracyCommand ?? (_highAccuracyCommand = new MvxCommand(OnHighAccuracy));

        private IMvxCommand _longTimeCommand;
        public IMvxCommand LongTimeCommand =>
            _longTimeCommand ?? (_longTimeCommand = new MvxCommand(OnLongTime));

        public OnBoardingTimerBarViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, ITutorialService tutorialService, IBrowserService browserService, IMvxNavigationService navigationService) : base(deviceController, appStartupService, navigationService)
        {
            _tutorialService = tutorialService;
            _browserService = browserService;
        }

        private Task OnHelp()
            => _browserService.OpenBrowser(BrowserService.TimerBarLearnMoreUrl);

        private void OnHighAccuracy()
        {
            SelectedChoice = TimerBarLengthChoiceEnum.Accurate;
            // Written to the settings at once, before OnFinish runs.
            MeasurementModeOptionSettings.TimerBarDuration = TimerBarDuration.Default;
        }

        private void OnLongTime()
        {
            SelectedChoice = TimerBarLengthChoiceEnum.Long;
            MeasurementModeOptionSettings.TimerBarDuration = TimerBarDuration.Extended;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // New-device setup ends on this screen, so its button reads Finish; other contexts
            // show Continue.
            ButtonTitle = Context == Context.NewDevice ? Localisation.Common_Finish : Localisation.Common_Continue;

            // Any stored duration other than Default is shown as the long choice and is rewritten
            // as Extended through OnLongTime.
            if (MeasurementModeOptionSettings.TimerBarDuration == TimerBarDuration.Default) OnHighAccuracy();
            else OnLongTime();
        }

        protected override async Task OnFinish()
        {
            // OnBoarding continues the base flow. NewDevice pops back to
            // SelectBravodexDeviceViewModel and closes every screen above it. Any other context
            // just closes this screen.
            if (Context == Context.OnBoarding) await base.OnFinish();
            else if (Context == Context.NewDevice) await NavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(BravodexDevice.SelectBravodexDeviceViewModel), closeAll: true));
            else
            {
                _isGoingBack = true;
                await Close();
            }
        }
    }
}
