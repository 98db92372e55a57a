/*
 * Lets the user delete their account after re-entering a password, then signs them out. Delete
 * runs the request on a background task and swaps in a fresh cancellation source, so a repeated
 * tap cancels the request already in flight. If the controller accepts the password, the view
 * model records that, shows a confirmation dialog and runs Logout. Otherwise it raises ShowError.
 * Close reads the same flag, so leaving the screen after a successful deletion also logs out
 * instead of only closing.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.AppStartup;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Account
{
    public class AccountDeletionViewModel : BaseViewModel
    {
        #region Properties
        private readonly ILoginController _loginController;
        private readonly IUserAccountController _accountController;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Becomes true only after DeleteAccount succeeds, and nothing resets it; from then on
        /// Close routes through Logout.
        /// </summary>
        private bool _confirmedPassword = false;
        private CancellationTokenSource _cancellationSource;

        private string _password;
        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                // The command's can-execute depends on Password, so this change notification lets
                // bindings on DeleteCommand refresh as the user types.
                RaisePropertyChanged(() => DeleteCommand);
            }
        }

        private bool _showError = false;
        public bool ShowError
        {
            get => _showError;
            set => SetProperty(ref _showError, value);
        }
        #endregion

        #region Commands
        private MvxCommand _deleteCommand;
        public MvxCommand DeleteCommand
        {
            // Enabled only while Password is non-empty, so both null and "" disable the delete
            // button.
            get => _deleteCommand ?? (_deleteCommand = new MvxCommand(Delete, () => !string.IsNullOrEmpty(Password)));
        }
        #endregion

        public AccountDeletionViewModel(IMvxNavigationService navigationService, IUserAccountController accountController, IDialogService dialogService, ILoginController loginController) : base(navigationService)
        {
            _accountController = accountController;
            _dialogService = dialogService;
            _loginController = loginController;
        }

        #region Navigation
        protected override async Task Close()
        {
            if (_confirmedPassword)
                await Logout();
            else
                await base.Close();
        }
        #endregion

        #region Button commands
        private void Delete()
        {
            // Hides any earlier failure before the new attempt; it reappears only if this attempt
            // fails.
            ShowError = false;

            Task.Run(async () =>
            {
                // Manage Cancellation
                var source = new CancellationTokenSource();
                var token = source.Token;
                // The atomic swap leaves only the newest request with a live token; the source it
                // replaces is cancelled and disposed, so a second tap abandons the first request.
                var previous = Interlocked.Exchange(ref _cancellationSource, source);
                if (previous != null)
                {
                    previous.Cancel();
                    previous.Dispose();
                }

                var request = await _accountController.DeleteAccount(Password, token);
                if (request)
                {
                    // Set before the dialog is awaited, so a Close that arrives while the dialog
                    // is open still logs out.
                    _confirmedPassword = true;
                    await _dialogService.ShowOkAsync(
                        Localisation.App_Device_Settings_Delete_Account_Dialog_Title,
                        Localisation.App_Device_Settings_Delete_Account_Dialog_Subtitle,
                        DialogIcon.None,
                        Orientation.Vertical,
                        false);

                    await Logout();
                }
                else
                {
                    ShowError = true;
                }
            });
        }

        private async Task Logout()
        {
            // Closes this screen, signs out, and then opens the welcome screen; all three calls
            // run in this order.
            await base.Close();
            await _loginController.Logout(false);
            await NavigationService.Navigate<WelcomeViewModel>();
        }
        #endregion
    }
}
