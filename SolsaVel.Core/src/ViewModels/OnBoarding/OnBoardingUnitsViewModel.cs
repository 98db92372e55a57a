/*
 * Asks the user to choose metric or imperial units and saves the choice when the step finishes.
 * The constructor restores an earlier choice from the onboarding settings. The two commands keep
 * the flags exclusive of each other. OnFinish writes the result back before handing on to the base
 * flow.
 */
using System.Threading.Tasks;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingUnitsViewModel : BaseOnBoardingViewModel
    {
        private bool _metricSelected;
        private bool _imperialSelected;

        protected override string AnalyticsPageClosedId => "OnBoardingUnitsViewModel";

        public bool MetricSelected { get => _metricSelected; set => SetProperty(ref _metricSelected, value); }
        public bool ImperialSelected { get => _imperialSelected; set => SetProperty(ref _imperialSelected, value); }
        /// <summary>
        /// Computed from the two flags, so it raises no change of its own; each place that changes
        /// a flag raises it explicitly.
        /// </summary>
        public bool SomethingSelected => MetricSelected || ImperialSelected;

        private IMvxCommand _metricSelectedCommand;
        public IMvxCommand MetricSelectedCommand => _metricSelectedCommand ?? (_metricSelectedCommand = new MvxCommand(OnMetricSelected));

        private IMvxCommand _imperialSelectedCommand;
        public IMvxCommand ImperialSelectedCommand => _imperialSelectedCommand ?? (_imperialSelectedCommand = new MvxCommand(OnImperialSelected));

        public OnBoardingUnitsViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(deviceController, appStartupService, navigationService)
        {
            // Without a saved choice, both flags stay false and nothing is shown selected.
            if (OnBoardingSettings.HasSelectedUnits)
            {
                MetricSelected = !OnBoardingSettings.SelectedImperialUnits;
                ImperialSelected = OnBoardingSettings.SelectedImperialUnits;
                RaisePropertyChanged(nameof(SomethingSelected));
            }
        }

        private void OnMetricSelected()
        {
            MetricSelected = true;
            ImperialSelected = false;
            // Raised by hand after both flags are set, because SomethingSelected is derived from
            // them.
            RaisePropertyChanged(nameof(SomethingSelected));
        }

        private void OnImperialSelected()
        {
            ImperialSelected = true;
            MetricSelected = false;
            RaisePropertyChanged(nameof(SomethingSelected));
        }

        protected override Task OnFinish()
        {
            OnBoardingSettings.HasSelectedUnits = true;
            // Only the imperial flag is saved. Finishing with nothing selected stores false here,
            // which reads back as metric, since HasSelectedUnits is now true.
            OnBoardingSettings.SelectedImperialUnits = ImperialSelected;
            return base.OnFinish();
        }
    }
}
