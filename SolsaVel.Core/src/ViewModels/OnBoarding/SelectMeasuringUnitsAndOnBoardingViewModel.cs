/*
 * Combines the unit choice and the onboarding flow choice on a single page. Initialize preselects
 * units from the device country, using the same three-code rule as the unit-only page, and loads
 * the flow type already stored in onboarding settings. Two commands let the view change each
 * choice on its own. OnFinish stores and tracks both choices, then restarts onboarding through the
 * startup service. It passes 5 for Lite, 6 for None, and no argument for any other flow type.
 */
using System.Threading.Tasks;
using System;
using MvvmCross.Commands;
using SolsaVel.Core.Services;
using MvvmCross.Navigation;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class SelectMeasuringUnitsAndOnBoardingViewModel : BaseOnBoardingViewModel
    {
        private readonly ILocaleService _localeService;

        private MeasuringUnitSelection _measuringUnitsSelection;
        public MeasuringUnitSelection MeasuringUnitsSelection { get => _measuringUnitsSelection; set => SetProperty(ref _measuringUnitsSelection, value); }

        private IMvxCommand<MeasuringUnitSelection> _measuringUnitsSelectCommand;
        public IMvxCommand<MeasuringUnitSelection> MeasuringUnitsSelectCommand => _measuringUnitsSelectCommand ?? (_measuringUnitsSelectCommand = new MvxCommand<MeasuringUnitSelection>(OnMeasuringUnitSelection));


        private OnBoardingFlowType _onBoardingSelection;
        public OnBoardingFlowType OnBoardingSelection { get => _onBoardingSelection; set => SetProperty(ref _onBoardingSelection, value); }

        private IMvxCommand<OnBoardingFlowType> _onBoardingSelectCommand;
        public IMvxCommand<OnBoardingFlowType> OnBoardingSelectCommand => _onBoardingSelectCommand ?? (_onBoardingSelectCommand = new MvxCommand<OnBoardingFlowType>(OnOnBoardingSelection));

        protected override string AnalyticsPageClosedId => nameof(SelectMeasuringUnitsAndOnBoardingViewModel);

        public SelectMeasuringUnitsAndOnBoardingViewModel(IAccountService accountService,
                                            IAppStartupService appStartupService,
                                            ILocaleService localeService,
                                            IMvxNavigationService navigationService) : base(accountService,
                                                                                            appStartupService,
                                                                                            navigationService)
        {
            _localeService = localeService;
        }

        public override Task Initialize()
        {
            var country = _localeService.GetCountry();

            // The codes are compared without regard to case, and a null country matches none of
            // them, so it falls through to Metric.
            if (string.Equals(country, "US", StringComparison.InvariantCultureIgnoreCase) ||
               string.Equals(country, "LR", StringComparison.InvariantCultureIgnoreCase) ||
               string.Equals(country, "MM", StringComparison.InvariantCultureIgnoreCase))
            {
                MeasuringUnitsSelection = MeasuringUnitSelection.Imperial;
            }
            else
            {
                MeasuringUnitsSelection = MeasuringUnitSelection.Metric;
            }

            // The flow choice starts from the stored setting rather than a fixed default, so the
            // page shows whatever flow was saved last.
            OnBoardingSelection = OnBoardingSettings.OnBoardingSelection;

            return base.Initialize();
        }

        private void OnMeasuringUnitSelection(MeasuringUnitSelection option)
        {
            MeasuringUnitsSelection = option;
        }

        private void OnOnBoardingSelection(OnBoardingFlowType option)
        {
            OnBoardingSelection = option;
        }

        protected override Task OnFinish()
        {
            //onboarding selection
            OnBoardingSettings.OnBoardingSelection = OnBoardingSelection;
            // The analytics value is the enum name, for example "Lite", under the same flow-choice
            // key the flow-only page uses.
            AnalyticsService.Track(AnalyticsConstants.On_Boarding,
                                   (AnalyticsConstants.On_Boarding_Flow_Choice, OnBoardingSelection.ToString()));

            //units selection
            OnBoardingSettings.HasSelectedUnits = true;
            // Imperial gives true. Any other unit selection gives false.
            OnBoardingSettings.SelectedImperialUnits = this.MeasuringUnitsSelection == MeasuringUnitSelection.Imperial;
            AnalyticsService.Track(AnalyticsConstants.On_Boarding,
                       (AnalyticsConstants.On_Boarding_Units_Choice, MeasuringUnitsSelection.ToString()));

            // The stored flow choice picks the argument for the restart. For example, None takes
            // the second branch and calls TriggerNewOnBoarding(6).
            if (OnBoardingSelection == OnBoardingFlowType.Lite)
            {
                return _appStartupService.TriggerNewOnBoarding(5);
            }
            else if (OnBoardingSelection == OnBoardingFlowType.None)
            {
                return _appStartupService.TriggerNewOnBoarding(6);
            }

            // Full, and any flow type other than Lite or None, uses the overload with no argument.
            return _appStartupService.TriggerNewOnBoarding();
        }
    }
}
