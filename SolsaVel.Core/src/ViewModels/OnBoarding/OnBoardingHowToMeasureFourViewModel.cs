/*
 * Onboarding page whose body text is chosen once, at Initialize, by whether HasProModule reports a
 * pro module; everything else is left to the base page.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.OnBoarding;

public class OnBoardingHowToMeasureFourViewModel : BaseOnBoardingViewModel
{
    private string _bodyText;
    public string BodyText
    {
        get => _bodyText;
        set => SetProperty(ref _bodyText, value);
    }
    
    protected override string AnalyticsPageClosedId => nameof(OnBoardingHowToMeasureFourViewModel);
    public static bool EnableContinue { get; set; } = false;
    
    public OnBoardingHowToMeasureFourViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService)
        : base(deviceController, appStartupService, navigationService) {
    }

    public override Task Initialize()
    {
        // Evaluated only at initialisation, so the text does not change if module state changes
        // while the page is open.
        BodyText = HasProModule() ? Localisation.On_Boarding_How_To_Measure_Four_Body_Pro : Localisation.On_Boarding_How_To_Measure_Four_Body;
        return base.Initialize();
    }
}
