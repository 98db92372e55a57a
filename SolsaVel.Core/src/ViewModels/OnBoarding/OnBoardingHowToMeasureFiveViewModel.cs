/*
 * Onboarding page with no logic beyond its analytics id; EnableContinue is a static flag, false by
 * default, shared by every instance of this page type.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.OnBoarding;

public class OnBoardingHowToMeasureFiveViewModel : BaseOnBoardingViewModel
{
    protected override string AnalyticsPageClosedId => nameof(OnBoardingHowToMeasureFiveViewModel);
    public static bool EnableContinue { get; set; } = false;

    public OnBoardingHowToMeasureFiveViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService)
        : base(deviceController, appStartupService, navigationService) {
    }
}
