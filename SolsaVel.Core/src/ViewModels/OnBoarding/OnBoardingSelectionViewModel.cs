/*
 * Lets the user pick an onboarding flow type, starting from Full, and saves the choice to
 * onboarding settings when the page finishes. The view calls SelectCommand to change Selection.
 * OnFinish then writes Selection to settings, reports its enum name to analytics and passes
 * control to the base finish logic.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using MvvmCross.Navigation;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingSelectionViewModel : BaseOnBoardingViewModel
    {
        private OnBoardingFlowType _selection;
        public OnBoardingFlowType Selection { get => _selection; set => SetProperty(ref _selection, value); }

        private IMvxCommand<OnBoardingFlowType> _selectCommand;
        /// <summary>
        /// The command is created on first access and the same instance is returned after that, so
        /// the view always binds to one command object.
        /// </summary>
        public IMvxCommand<OnBoardingFlowType> SelectCommand => _selectCommand ?? (_selectCommand = new MvxCommand<OnBoardingFlowType>(OnSelection));

        protected override string AnalyticsPageClosedId => nameof(OnBoardingSelectionViewModel);

        public string HintText => Localisation.On_Boarding_Start_Selection_Overall_Hint;

        public OnBoardingSelectionViewModel(IAccountService accountService,
                                            IAppStartupService appStartupService,
                                            IMvxNavigationService navigationService) : base(accountService,
                                                                                            appStartupService,
                                                                                            navigationService)
        {

        }

        public override Task Initialize()
        {
            // Full is set before base.Initialize runs, so the view shows Full at first, and Full
            // is what OnFinish saves if the user never chooses.
            Selection = OnBoardingFlowType.Full;

            return base.Initialize();
        }

        private void OnSelection(OnBoardingFlowType option)
        {
            Selection = option;
        }

        protected override Task OnFinish()
        {
            // The choice is stored before base.OnFinish runs, so the base finish logic runs with
            // the new value already in settings.
            OnBoardingSettings.OnBoardingSelection = Selection;

            AnalyticsService.Track(AnalyticsConstants.On_Boarding,
                                   (AnalyticsConstants.On_Boarding_Flow_Choice, Selection.ToString()));

            return base.OnFinish();
        }
    }
}
