using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.ViewModels.Account;

namespace SolsaVel.Core.ViewModels.AppStartup
{
    /// <summary>
    /// First screen when nobody is signed in: sign in, create an account, or read why one is needed.
    /// </summary>
    public class WelcomeViewModel : BaseViewModel
    {
        private IMvxAsyncCommand _loginCommand;
        private IMvxAsyncCommand _registerCommand;
        private IMvxAsyncCommand _whyDoINeedAccountCommand;

        /// <summary>
        /// LoginViewModel's parameter picks its mode: true signs in, false registers.
        /// </summary>
        public IMvxAsyncCommand LoginCommand => _loginCommand ??= new MvxAsyncCommand(() => NavigationService.Navigate<LoginViewModel, bool>(true));
        public IMvxAsyncCommand RegisterCommand => _registerCommand ??= new MvxAsyncCommand(() => NavigationService.Navigate<LoginViewModel, bool>(false));
        public IMvxAsyncCommand WhyDoINeedAccountCommand => _whyDoINeedAccountCommand ??= new MvxAsyncCommand(() => NavigationService.Navigate<WhyDoINeedAccountViewModel>());

        public WelcomeViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }
    }
}
