/*
 * Onboarding page with no logic beyond its analytics id. EnableContinue is a static flag, false by
 * default and shared by every instance of this page type.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingHowToMeasureSixViewModel : BaseOnBoardingViewModel
    {
        protected override string AnalyticsPageClosedId => nameof(OnBoardingHowToMeasureSixViewModel);
        public static bool EnableContinue { get; set; } = false;
        
        public OnBoardingHowToMeasureSixViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService)
            : base(deviceController, appStartupService, navigationService) {
        }
    }
}
