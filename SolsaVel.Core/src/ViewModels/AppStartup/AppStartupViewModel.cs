using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.ViewModels.AppStartup
{
    /// <summary>
    /// The app start. Its view runs StartupCommand once: the late services are set up, then the
    /// startup service opens the first screen from the stored sign-in and onboarding state.
    /// </summary>
    public class AppStartupViewModel : BaseViewModel
    {
        private readonly IAppStartupService _appStartupService;
        private IMvxAsyncCommand _startupCommand;

        public IMvxAsyncCommand StartupCommand => _startupCommand ??= new MvxAsyncCommand(OnStartup);

        public AppStartupViewModel(IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _appStartupService = appStartupService;
        }

        private async Task OnStartup()
        {
            await _appStartupService.SetupLastChance();
            await _appStartupService.Start();
        }
    }
}
