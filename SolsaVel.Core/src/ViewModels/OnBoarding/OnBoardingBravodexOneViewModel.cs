/*
 * Onboarding page offering two actions: open an external page in the browser, or skip ahead.
 * Skipping writes the ReferencePoint stage into OnBoardingSettings before asking the startup
 * service to navigate, so GoToCurrentStage is called only after the new stage is stored.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingBravodexOneViewModel : BaseOnBoardingViewModel
    {
        private readonly ITutorialService _tutorialService;
        private readonly IBrowserService _browserService;

        private IMvxCommand _onLearnMoreCommand;
        /// <summary>
        /// Commands are built lazily on first read and then cached, so every binding receives the
        /// same instance.
        /// </summary>
        public IMvxCommand OnLearnMoreCommand => _onLearnMoreCommand ??= new MvxAsyncCommand(OnLearnMore);

        private IMvxCommand _onSkipCommand;
        public IMvxCommand OnSkipCommand => _onSkipCommand ??= new MvxAsyncCommand(OnSkip);

        protected override string AnalyticsPageClosedId => nameof(OnBoardingBravodexOneViewModel);
        
        public OnBoardingBravodexOneViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, 
            ITutorialService tutorialService, IBrowserService browserService, IMvxNavigationService navigationService)
            : base(deviceController, appStartupService, navigationService)
        {
            _tutorialService = tutorialService;
            _browserService = browserService;
        }

        private async Task OnLearnMore()
        {
            await _browserService.OpenBrowser(BrowserService.BravodexOneUrl);
        }
        
        private Task OnSkip()
        {
            OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.ReferencePoint;
            return _appStartupService.GoToCurrentStage();
        }
    }
}
