/*
 * Runs a tip video sequence in which each Continue or Back opens a fresh instance of this same
 * view model, passing a parameter that names the next or previous stage, instead of changing the
 * current instance. Initialize reads the stage from that parameter. OnFinish maps the stage
 * forward and OnBack maps it backward, and the last forward step hands control to the startup
 * service. The goingBack flag is the only state OnBack and OnFinish share on one instance. Close
 * acts only when the parameter marks a help-menu launch, and then pops back to the measurement
 * mode screen.
 */
using System.Threading.Tasks;
using System;
using MvvmCross.Commands;
using SolsaVel.Core.Services;
using MvvmCross.Navigation;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.Measurement;
using MvvmCross.Presenters.Hints;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    /// <summary>
    /// Tip video sequence with Back support. The forward order is MoveQuickly, Pause, BeGentle,
    /// ReferencePoint, OnAndOff, and after that the new onboarding is triggered.
    /// </summary>
    public class OnBoardingTipVideoViewModel_NewOnBoarding : BaseOnBoardingViewModel
    {
        /// <summary>
        /// Stage_NewOnBoarding is a separate enum from OnBoardingSettings.Stage, so the cases here
        /// use a different set of stage values from the other tip video screen.
        /// </summary>
        private OnBoardingSettings.Stage_NewOnBoarding _currentStage;
        public OnBoardingSettings.Stage_NewOnBoarding CurrentStage { get => _currentStage; set => SetProperty(ref _currentStage, value); }

        private string _primayCTATitle;
        public string PrimaryCTATitle { get => _primayCTATitle; set => SetProperty(ref _primayCTATitle, value); }

        /// <summary>
        /// Gives one analytics id per stage, built from the enum name, e.g.
        /// "OnBoardingTipVideoViewModel_NewOnBoarding_Pause" while CurrentStage is Pause.
        /// </summary>
        protected override string AnalyticsPageClosedId => $"{nameof(OnBoardingTipVideoViewModel_NewOnBoarding)}_{CurrentStage}";

        /// <summary>
        /// A new command object is built on every read of the property, so two reads never return
        /// the same instance.
        /// </summary>
        public override MvxAsyncCommand CloseCommand
        {
            get => new MvxAsyncCommand(async () =>
            {
                await OnClosed();
            });
        }

        /// <summary>
        /// Back goes through OnBack, which picks the earlier stage from CurrentStage.
        /// </summary>
        public override MvxAsyncCommand BackCommand
        {
            get => new MvxAsyncCommand(async () =>
            {
                await OnBack();
            });
        }

        public OnBoardingTipVideoViewModel_NewOnBoarding(IAccountService accountService,
                                              IAppStartupService appStartupService,
                                              IMvxNavigationService navigationService) : base(accountService,
                                                                                                appStartupService,
                                                                                                navigationService)
        {

        }

        public override Task Initialize()
        {
            // Without a matching parameter, CurrentStage keeps its default enum value and
            // PrimaryCTATitle stays null.
            if (Parameter is OnBoardingSetStageViewModelParameter_NewOnBoarding parameter)
            {
                // The title is always Continue here, including on the last stage, where OnFinish
                // goes to the startup service instead of opening another video.
                CurrentStage = parameter.Stage;
                PrimaryCTATitle = Localisation.Common_Continue;
            }
            return base.Initialize();
        }

        protected Task OnClosed()
        {
            // A null parameter counts as not launched from the help menu, and closing then does
            // nothing.
            if (Parameter?.LaunchedFromHelpMenu == true)
            {
                // The parameters this class builds for Continue and Back never set
                // LaunchedFromHelpMenu, so screens opened from inside the sequence take the
                // do-nothing path on close.
                return NavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(MeasurementModeViewModel), true));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only OnBack sets this, and nothing resets it. Once Back has been used, OnFinish on this
        /// instance returns without navigating, unless Back was used on the first stage.
        /// </summary>
        bool goingBack = false;
        protected Task OnBack()
        {
            // For example, Back on Pause sets goingBack to true, while Back on MoveQuickly sets it
            // to false, so Continue still works after Back is pressed on the first stage.
            goingBack = CurrentStage != OnBoardingSettings.Stage_NewOnBoarding.MoveQuickly;

            switch (CurrentStage)
            {
                // MoveQuickly is the first stage, so Back stays on it.
                case OnBoardingSettings.Stage_NewOnBoarding.MoveQuickly:
                    return Task.CompletedTask;
                case OnBoardingSettings.Stage_NewOnBoarding.Pause:
                    // Back opens a new instance for the earlier stage rather than popping the
                    // current one.
                    return NavigationService.Navigate<OnBoardingTipVideoViewModel_NewOnBoarding, OnBoardingViewModelParameter>(
                            new OnBoardingSetStageViewModelParameter_NewOnBoarding
                            {
                                Stage = OnBoardingSettings.Stage_NewOnBoarding.MoveQuickly
                            });
                // BeGentle goes back to Pause. Each backward target here should stay the mirror
                // image of the forward step in OnFinish.
                case OnBoardingSettings.Stage_NewOnBoarding.BeGentle:
                    return NavigationService.Navigate<OnBoardingTipVideoViewModel_NewOnBoarding, OnBoardingViewModelParameter>(
                            new OnBoardingSetStageViewModelParameter_NewOnBoarding
                            {
                                Stage = OnBoardingSettings.Stage_NewOnBoarding.Pause
                            });
                case OnBoardingSettings.Stage_NewOnBoarding.ReferencePoint:
                    return NavigationService.Navigate<OnBoardingTipVideoViewModel_NewOnBoarding, OnBoardingViewModelParameter>(
                            new OnBoardingSetStageViewModelParameter_NewOnBoarding
                            {
                                Stage = OnBoardingSettings.Stage_NewOnBoarding.BeGentle
                            });
                // Any other stage, OnAndOff included, goes back to ReferencePoint.
                default:
                    return NavigationService.Navigate<OnBoardingTipVideoViewModel_NewOnBoarding, OnBoardingViewModelParameter>(
                            new OnBoardingSetStageViewModelParameter_NewOnBoarding
                            {
                                Stage = OnBoardingSettings.Stage_NewOnBoarding.ReferencePoint
                            });
            }
        }

        protected override Task OnFinish()
        {
            // Once Back has opened an earlier stage from this instance, finishing this instance
            // does nothing instead of opening another forward screen.
            if (goingBack)
                return Task.CompletedTask;

            switch (CurrentStage)
            {
                // Each case names the next stage. If you reorder the forward path, change these
                // targets and update OnBack to match, or Back will land on a stage that Continue
                // skips.
                case OnBoardingSettings.Stage_NewOnBoarding.MoveQuickly:
                    return NavigationService.Navigate<OnBoardingTipVideoViewModel_NewOnBoarding, OnBoardingViewModelParameter>(
                            new OnBoardingSetStageViewModelParameter_NewOnBoarding
                            {
                                Stage = OnBoardingSettings.Stage_NewOnBoarding.Pause
                            });
                case OnBoardingSettings.Stage_NewOnBoarding.Pause:
                    return NavigationService.Navigate<OnBoardingTipVideoViewModel_NewOnBoarding, OnBoardingViewModelParameter>(
                            new OnBoardingSetStageViewModelParameter_NewOnBoarding
                            {
                                Stage = OnBoardingSettings.Stage_NewOnBoarding.BeGentle
                            });
                case OnBoardingSettings.Stage_NewOnBoarding.BeGentle:
                    return NavigationService.Navigate<OnBoardingTipVideoViewModel_NewOnBoarding, OnBoardingViewModelParameter>(
                            new OnBoardingSetStageViewModelParameter_NewOnBoarding
                            {
                                Stage = OnBoardingSettings.Stage_NewOnBoarding.ReferencePoint
                            });
                // Worked path: finishing on ReferencePoint opens OnAndOff, and finishing on
                // OnAndOff falls to the default case below.
                case OnBoardingSettings.Stage_NewOnBoarding.ReferencePoint:
                    return NavigationService.Navigate<OnBoardingTipVideoViewModel_NewOnBoarding, OnBoardingViewModelParameter>(
                            new OnBoardingSetStageViewModelParameter_NewOnBoarding
                            {
                                Stage = OnBoardingSettings.Stage_NewOnBoarding.OnAndOff
                            });
                default:
                    // OnAndOff, and any stage not listed above, hands over to the startup service
                    // instead of opening another video.
                    return _appStartupService.TriggerNewOnBoarding();
            }
        }
    }
}
