/*
 * An onboarding screen view model that adds nothing to the base flow except its analytics id and a
 * static EnableContinue switch. That switch holds one value shared by all instances and is not
 * read in this class.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.Settings;


namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingAlmostFinishedViewModel : BaseOnBoardingViewModel
    {
        protected override string AnalyticsPageClosedId => "OnBoardingAlmostFinishedViewModel";

        public static bool EnableContinue
        {
            get;
            set;
        }

        public OnBoardingAlmostFinishedViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(deviceController, appStartupService, navigationService)
        {
        }
    }
}
