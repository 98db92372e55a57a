/*
 * Asks the user to choose metric or imperial units and preselects one based on the device country.
 * Initialize reads the country from the locale service, and SelectCommand lets the view change
 * Selection. OnFinish records the choice in two settings stores and tracks it in analytics. It
 * then asks the startup service for the next stage instead of calling the base finish logic.
 */
using System.Threading.Tasks;
using System;
using MvvmCross.Commands;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using MvvmCross.Navigation;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class SelectMeasuringUnitViewModel : BaseOnBoardingViewModel
    {
        private readonly ILocaleService _localeService;
        private MeasuringUnitSelection _selection;
        public MeasuringUnitSelection Selection { get => _selection; set => SetProperty(ref _selection, value); }

        IMvxCommand<MeasuringUnitSelection> _selectCommand;
        public IMvxCommand<MeasuringUnitSelection> SelectCommand => _selectCommand ?? (_selectCommand = new MvxCommand<MeasuringUnitSelection>(OnSelection));

        protected override string AnalyticsPageClosedId => nameof(SelectMeasuringUnitViewModel);

        public SelectMeasuringUnitViewModel(IAccountService accountService,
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

            // The three codes are compared without regard to case, so "us" also gives Imperial.
            // Any other country, including null, which the static string.Equals treats as unequal,
            // gives Metric.
            if (string.Equals(country, "US", StringComparison.InvariantCultureIgnoreCase) ||
               string.Equals(country, "LR", StringComparison.InvariantCultureIgnoreCase) ||
               string.Equals(country, "MM", StringComparison.InvariantCultureIgnoreCase))
            {
                Selection = MeasuringUnitSelection.Imperial;
            }
            else
            {
                Selection = MeasuringUnitSelection.Metric;
            }

            return base.Initialize();
        }

        protected override Task OnFinish()
        {
            // Set to true whichever unit was chosen, which marks that the unit step has been
            // completed.
            OnBoardingSettings.HasSelectedUnits = true;
            // Both flags come from the same Selection. Imperial gives SelectedImperialUnits true
            // and MetricSelected false, and Metric gives the reverse.
            OnBoardingSettings.SelectedImperialUnits = this.Selection == MeasuringUnitSelection.Imperial;
            MeasuringUnitsSettings.MetricSelected = this.Selection == MeasuringUnitSelection.Metric;

            AnalyticsService.Track(AnalyticsConstants.On_Boarding,
                        (AnalyticsConstants.On_Boarding_Units_Choice, Selection.ToString()));

            // base.OnFinish is not called here; the startup service decides which stage comes
            // next.
            return _appStartupService.GoToNextStage();
        }

        private void OnSelection(MeasuringUnitSelection option)
        {
            Selection = option;
        }
    }
}
