/*
 * Sends a password-reset email for an address that arrives as the navigation parameter. Each Email
 * assignment revalidates the address, and CanResetPassword combines that validity with IsBusy to
 * gate the reset command. A request raises ResetPasswordStarted, starts listening for returned
 * results and checks connectivity. When offline it opens DataDisconnectedViewModel, and a retry
 * result from that screen re-enters ProcessResetPasswordRequest through OnResultReturned. The
 * request is paired with a one-second minimum delay and its outcome is shown in a dialog. Success
 * then closes the screen, while failure raises ResetPasswordFailed and re-enables the command.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Account
{
    public class ForgotPasswordViewModel : BaseViewModel<string>
    {
        #region Properties
        private readonly IUserAccountController _accountController;
        private readonly IConnectivityService _connectivityService;
        private readonly IDialogService _dialogService;
        private readonly IBrowserService _browserService;

        private string _email;
        public string Email
        {
            get => _email;
            set
            {
                SetProperty(ref _email, value);
                // Every assignment, including the one in Initialize, revalidates, so IsEmailValid
                // and CanResetPassword track the text as it changes.
                ValidateEmail();
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                SetProperty(ref _isBusy, value);
                // CanResetPassword is computed, so its change must be raised by hand whenever
                // either of its inputs changes.
                RaisePropertyChanged(() => CanResetPassword);
            }
        }

        private bool _isEmailValid;
        public bool IsEmailValid
        {
            get => _isEmailValid;
            set
            {
                SetProperty(ref _isEmailValid, value);
                // Same as for IsBusy: keeps the reset command's enabled state in step with email
                // validity.
                RaisePropertyChanged(() => CanResetPassword);
            }
        }

        /// <summary>
        /// For example, a valid address while a request is running gives false, which blocks a
        /// second submission.
        /// </summary>
        public bool CanResetPassword => IsEmailValid && !IsBusy;
        #endregion

        #region Commands
        private MvxAsyncCommand _forgotPasswordCommand;
        public MvxAsyncCommand ForgotPasswordCommand
        {
            // The can-execute predicate reads CanResetPassword; OnForgotPasswordRequest checks it
            // again because the command can also be executed directly.
            get => _forgotPasswordCommand ?? (_forgotPasswordCommand = new MvxAsyncCommand(OnForgotPasswordRequest, () => CanResetPassword));
        }

        private MvxAsyncCommand _viewTermsCommand;
        public MvxAsyncCommand ViewTermsCommand
        {
            get => _viewTermsCommand ?? (_viewTermsCommand = new MvxAsyncCommand(ViewTerms));
        }
        #endregion

        #region Events
        public EventHandler ResetPasswordFailed
        {
            get;
            set;
        }

        public EventHandler ResetPasswordStarted
        {
            get;
            set;
        }
        #endregion

        #region Constructor
        public ForgotPasswordViewModel(IUserAccountController accountController, IConnectivityService connectivityService, IDialogService dialogService, IBrowserService browserService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _accountController = accountController;
            _connectivityService = connectivityService;
            _dialogService = dialogService;
            _browserService = browserService;
        }
        #endregion

        #region Initialisation
        public override Task Initialize()
        {
            // The incoming address goes through the Email setter, so validation runs before the
            // screen is shown.
            Email = Parameter;
            return base.Initialize();
        }
        #endregion

        #region Listen Results
        protected override async Task OnResultReturned(ViewModelResultMessage message)
        {
            // Results from any other view model are ignored, and listening stays on for them.
            if (message.IsFrom<DataDisconnectedViewModel>())
            {
                // Stop listening for results
                StopListeningForReturnResults();

                // If the user select to retry then we want to try sending the email again
                bool shouldRetry = message.GetResult<bool>(true);
                if (shouldRetry)
                    await ProcessResetPasswordRequest();
            }
        }
        #endregion

        #region Actions
        private async Task OnForgotPasswordRequest()
        {
            // If we can't reset the password then early exit
            if (!CanResetPassword)
                return;

            ResetPasswordStarted?.Invoke(this, EventArgs.Empty);
            // Listening must begin before the connectivity check, because the disconnected screen
            // opened there reports its retry choice back through OnResultReturned.
            StartListeningForReturnResults();

            bool hasConnection = await CheckDataConnection();
            // When offline, the request resumes only if the user chooses retry on the disconnected
            // screen.
            if (!hasConnection)
                return;

            await ProcessResetPasswordRequest();
        }
        private async Task ProcessResetPasswordRequest()
        {
            // Disables the command for the whole request, so repeated taps do nothing until the
            // finally block decides the state.
            IsBusy = true;
            CancellationTokenSource cancellationSource = new CancellationTokenSource();

            bool success = false;
            try
            {
                // Check for request cancellation
                cancellationSource.Token.ThrowIfCancellationRequested();

                // Request minimum wait
                var minWaitTask = Task.Delay(1000, cancellationSource.Token);

                // Request send forgot password email
                var request = _accountController.ResetPassword(Email?.ToLower(), cancellationSource.Token);

                // Waits for both tasks, so the result dialog never appears sooner than one second
                // after the request starts, even when the reply is fast.
                await Task.WhenAll(minWaitTask, request);

                // Check for request cancellation
                cancellationSource.Token.ThrowIfCancellationRequested();

                // Both tasks have completed at this point, so Result does not block; a null task
                // counts as failure.
                success = request?.Result ?? false;
            }
            catch (OperationCanceledException) 
            {
                // If the operation was cancelled then deem it a failure due to not having a successful response
                success = false;
            }
            finally
            {
                // Build dialog strings
                string title = success ? Localisation.Reset_Password_Success_Dialog_Title : Localisation.Reset_Password_Failed_Dialog_Title;
                // The address is inserted into both the success and failure messages.
                string body = success ? string.Format(Localisation.Reset_Password_Success_Dialog_Body, Email) : string.Format(Localisation.Reset_Password_Failed_Dialog_Body, Email);

                // Show dialog
                await _dialogService.ShowOkAsync(
                    title,
                    body,
                    DialogIcon.None,
                    Orientation.Vertical,
                    false);

                // Any exception other than cancellation also reaches this finally block: it shows
                // the failure dialog and raises ResetPasswordFailed, and then propagates.
                if (success)
                {
                    // If successfully we want to close this viewmodel
                    await CloseCommand.ExecuteAsync();
                }
                else
                {
                    // If failed we want to notify subscribers
                    ResetPasswordFailed?.Invoke(this, EventArgs.Empty);
                }

                // After success IsBusy stays true, keeping the command disabled while the screen
                // closes; after failure it returns to false so the user can retry.
                IsBusy = success;
            }
        }

        public bool ValidateEmail()
        {
            // Public and returns the result, so callers can validate on demand as well as through
            // the Email setter.
            IsEmailValid = AuthenticationUtilities.IsValidEmail(Email);
            return IsEmailValid;
        }

        /// <summary>
        /// Returns false after opening the disconnected screen, which tells the caller to stop and
        /// wait for a retry result.
        /// </summary>
        private async Task<bool> CheckDataConnection()
        {
            // Return early if we have a connection
            if (_connectivityService.IsConnected())
                return true;

            // Show data disconnect viewmodel
            await NavigationService.Navigate<DataDisconnectedViewModel>();

            return false;
        }

        /// <summary>
        /// Opens BrowserService.PrivacyPolicyUrl through the browser service.
        /// </summary>
        private Task ViewTerms()
            => _browserService.OpenBrowser(BrowserService.PrivacyPolicyUrl);
        #endregion
    }
}
