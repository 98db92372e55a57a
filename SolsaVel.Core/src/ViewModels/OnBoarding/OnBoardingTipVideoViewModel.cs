/*
 * Shows one tip-video stage of onboarding and decides where its buttons lead. Initialize takes the
 * stage from a stage parameter, or falls back to the stage held in onboarding settings, and sets
 * the primary button title, which is the finish label only for the request-support stage. When the
 * page was opened from the help menu, OnFinish opens a new instance of this view model for the
 * following stage. After the last stage, it pops back to the measurement mode screen, which is
 * also what closing does. When the page was not opened from the help menu, finishing goes to the
 * base flow and closing does nothing.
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
    public class OnBoardingTipVideoViewModel : BaseOnBoardingViewModel
    {
        private OnBoardingSettings.Stage _currentStage;
        public OnBoardingSettings.Stage CurrentStage { get => _currentStage; set => SetProperty(ref _currentStage, value); }

        private string _primayCTATitle;
        public string PrimaryCTATitle { get => _primayCTATitle; set => SetProperty(ref _primayCTATitle, value); }

        /// <summary>
        /// The stage's enum name is added to the id so that each stage is reported on its own, for
        /// example "OnBoardingTipVideoViewModel_TipVideo_Pause".
        /// </summary>
        protected override string AnalyticsPageClosedId => $"{nameof(OnBoardingTipVideoViewModel)}_{CurrentStage}";

        public override MvxAsyncCommand CloseCommand
        {
            // Overrides the base close command so that closing goes through OnClosed, which
            // navigates only for the help-menu path.
            get => new MvxAsyncCommand(async () =>
            {
                await OnClosed();
            });
        }

        public OnBoardingTipVideoViewModel(IAccountService accountService, IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(accountService, appStartupService, navigationService)
        {

        }

        public override Task Initialize()
        {
            // Only a stage parameter carries a stage. A null parameter or any other parameter type
            // goes to the fallback branch.
            if (Parameter is OnBoardingSetStageViewModelParameter parameter)
            {
                CurrentStage = parameter.Stage;

                //edge case for last stage
                if (CurrentStage == OnBoardingSettings.Stage.TipVideo_RequestSupport)
                {
                    // No tip follows this stage, so the button uses the finish label instead of
                    // Continue.
                    PrimaryCTATitle = Localisation.Take_Measurement_Button_Finish;
                }
                else
                {
                    PrimaryCTATitle = Localisation.Common_Continue;
                }
            }
            else
            {
                //defaults to prev view's stage
                CurrentStage = OnBoardingSettings.OnBoardingStage;

                // With no stage parameter, the title is always Continue, even if the stage taken
                // from settings is the last one.
                PrimaryCTATitle = Localisation.Common_Continue;
            }


            return base.Initialize();
        }

        protected Task OnClosed()
        {
            // Comparing with true treats a null Parameter the same as false, so closing only
            // navigates on the help-menu path.
            if (Parameter?.LaunchedFromHelpMenu == true)
            {
                return NavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(MeasurementModeViewModel), true));
            }

            // Outside the help menu, closing completes at once without any navigation.
            return Task.CompletedTask;
        }

        protected override Task OnFinish()
        {
            // Only the help-menu path walks through the stages here. The regular onboarding path
            // goes straight to base.OnFinish below.
            if (Parameter?.LaunchedFromHelpMenu == true)
            {
                // Each Continue opens a fresh instance for the next stage, in this order: TurnOn,
                // ReferencePoint, PlacingBravodex_Intro, PlacingBravodex_Gently, MoveQuickly,
                // Pause, Accuracy, Obstacles, TakeTime, RequestSupport. To reorder, edit the case
                // that points to each stage.
                switch (CurrentStage)
                {
                    case OnBoardingSettings.Stage.TipVideo_TurnOn:
                        // The parameter is typed as the base parameter type but is created as the
                        // stage subtype. The next instance's Initialize recovers the stage by
                        // testing the type, and LaunchedFromHelpMenu = true keeps that instance on
                        // this path.
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_ReferencePoint
                        });
                    case OnBoardingSettings.Stage.TipVideo_ReferencePoint:
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Intro
                        });
                    case OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Intro:
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Gently
                        });
                    case OnBoardingSettings.Stage.TipVideo_PlacingBravodex_Gently:
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_MoveQuickly
                        });
                    case OnBoardingSettings.Stage.TipVideo_MoveQuickly:
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_Pause
                        });
                    case OnBoardingSettings.Stage.TipVideo_Pause:
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_Accuracy
                        });
                    case OnBoardingSettings.Stage.TipVideo_Accuracy:
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_Obstacles
                        });
                    case OnBoardingSettings.Stage.TipVideo_Obstacles:
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_TakeTime
                        });
                    case OnBoardingSettings.Stage.TipVideo_TakeTime:
                        return NavigationService.Navigate<OnBoardingTipVideoViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter
                        {
                            LaunchedFromHelpMenu = true,
                            Stage = OnBoardingSettings.Stage.TipVideo_RequestSupport
                        });
                    case OnBoardingSettings.Stage.TipVideo_RequestSupport:
                        // The last stage leaves the sequence by popping to the measurement mode
                        // screen. This is the same target OnClosed uses, so finishing and closing
                        // end in the same place.
                        return NavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(MeasurementModeViewModel), true));
                    // A stage that is not listed here, such as a non-video stage taken from
                    // settings, breaks out and reaches base.OnFinish even on the help-menu path.
                    default:
                        break;
                }
            }

            return base.OnFinish();
        }
    }
}
