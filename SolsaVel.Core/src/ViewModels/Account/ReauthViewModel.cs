using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.ViewModels.AppStartup;

namespace SolsaVel.Core.ViewModels.Account
{
    /// <summary>
    /// Shown when the session can no longer be renewed silently: the signed-in user enters the
    /// password again to continue, resets it, or signs out.
    /// </summary>
    public class ReauthViewModel : BaseViewModel
    {
        private string _message;
        private string _password;
        private bool _isBusy;
        private IMvxAsyncCommand _continueCommand;
        private IMvxAsyncCommand _forgotPasswordCommand;
        private IMvxAsyncCommand _logOutCommand;

        public string Email => LoginController.CurrentUser?.Email;
        public string Message { get => _message; set => SetProperty(ref _message, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        public IMvxAsyncCommand ContinueCommand => _continueCommand ??= new MvxAsyncCommand(OnContinue);
        public IMvxAsyncCommand ForgotPasswordCommand => _forgotPasswordCommand ??= new MvxAsyncCommand(() => NavigationService.Navigate<ForgotPasswordViewModel, string>(Email ?? string.Empty));
        public IMvxAsyncCommand LogOutCommand => _logOutCommand ??= new MvxAsyncCommand(OnLogOut);

        public ReauthViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public override async Task Initialize()
        {
            // A stored password without a token means the app was updated to token sign-in.
            Message = await LoginController.IsFirstTimeRelogin() ? Localisation.Reauth_First_Login_Message : Localisation.Reauth_Session_Expired_Message;
            await base.Initialize();
        }

        private async Task OnContinue()
        {
            if (!AuthenticationUtilities.IsValidPassword(Password))
            {
                await DialogService.ShowOkAsync(Localisation.Common_Error, string.Format(Localisation.Login_Invalid_Password_Short, 4));
                return;
            }

            IsBusy = true;
            var response = await LoginController.Login(Email, Password, CancellationToken.None);
            IsBusy = false;
            if (response == LoginResponse.Success)
            {
                await Close();
                return;
            }

            var warning = response is LoginResponse.NetworkFailure or LoginResponse.OperationTimeout ? Localisation.Login_Connectivity_Error : Localisation.Login_Warning_Wrong_Credentials;
            await DialogService.ShowOkAsync(Localisation.Common_Error, $"{Localisation.Login_failed}\n{warning}");
        }

        private async Task OnLogOut()
        {
            await LoginController.Logout(true);
            await NavigationService.Navigate<WelcomeViewModel>();
        }
    }
}
