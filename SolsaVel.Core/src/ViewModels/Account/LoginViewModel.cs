/*
 * Drives a combined sign-in and registration screen, where one primary command runs either the
 * login path or the register path depending on IsLoginMode. Setting an input property reruns its
 * validator, which updates the validity flags and the inline error texts. Each flag then raises
 * change notifications for the derived Can* properties so bound buttons refresh. Before sending a
 * request the code checks connectivity; when offline it navigates to DataDisconnectedViewModel and
 * retries from OnResultReturned if that screen reports true. Requests run under a shared
 * CancellationTokenSource, which is cancelled and disposed when the screen closes.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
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
	/// <summary>
	/// The bool navigation parameter selects the starting mode: true opens in login mode, false in
	/// register mode.
	/// </summary>
	public class LoginViewModel : BaseViewModel<bool>
	{
		private readonly ILoginController _loginController;
		private readonly IConnectivityService _connectivityService;
		private readonly IAppStartupService _appStartupService;
		private readonly IDialogService _dialogService;
		private readonly IToastService _toastService;
		private readonly IBrowserService _browserService;
		/// <summary>
		/// Token source for the request in flight, or null when none; CancelAndDisposeSource
		/// releases it and a fresh one is created per request.
		/// </summary>
		private CancellationTokenSource _cancellationSource;

		public string Title { get => _title; set => SetProperty(ref _title, value); }
		public string ButtonTitle { get => _buttonTitle; set => SetProperty(ref _buttonTitle, value); }
		public string ChangeModeText { get => _changeModeText; set => SetProperty(ref _changeModeText, value); }
		public string ChangeModeTextPrefix { get => _changeModeTextPrefix; set => SetProperty(ref _changeModeTextPrefix, value); }
		public string ChangeModeTextSuffix { get => _changeModeTextSuffix; set => SetProperty(ref _changeModeTextSuffix, value); }
		public string FullName
		{
			get
			{
				return _fullName;
			}
			set
			{
				SetProperty(ref _fullName, value);
				ValidateFullName();
			}
		}
		public string Email
		{
			get
			{
				return _email;
			}
			set
			{
				// Stores the result of FormatEmailAddress rather than the raw input, so the getter
				// may differ from what was typed, and validation runs on the formatted value.
				SetProperty(ref _email, AuthenticationUtilities.FormatEmailAddress(value));
				ValidateEmail();
			}
		}
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				SetProperty(ref _password, value);
				// ValidatePassword also reruns the confirmation check, so editing Password can
				// invalidate a confirmation that matched before.
				ValidatePassword();
			}
		}
		public string PasswordConfirm
		{
			get
			{
				return _passwordConfirm;
			}
			set
			{
				SetProperty(ref _passwordConfirm, value);
				ValidateConfirmPassword();
			}
		}

		/// <summary>
		/// The Can* properties have no backing field, so each flag that feeds them raises their
		/// notifications by hand in its setter.
		/// </summary>
		public bool IsEmailValid { get => _isEmailValid; set { SetProperty(ref _isEmailValid, value); RaisePropertyChanged(() => CanLogin); RaisePropertyChanged(() => CanRegister); RaisePropertyChanged(() => CanPrimaryCTA); } }
		public bool IsPasswordValid { get => _isPasswordValid; set { SetProperty(ref _isPasswordValid, value); RaisePropertyChanged(() => CanLogin); RaisePropertyChanged(() => CanRegister); RaisePropertyChanged(() => CanPrimaryCTA); } }
		public bool IsConfirmPasswordValid { get => _isConfirmPasswordValid; set { SetProperty(ref _isConfirmPasswordValid, value); RaisePropertyChanged(() => CanRegister); RaisePropertyChanged(() => CanPrimaryCTA); } }
		public bool IsFullNameValid { get => _isFullNameValid; set { SetProperty(ref _isFullNameValid, value); RaisePropertyChanged(() => CanRegister); RaisePropertyChanged(() => CanPrimaryCTA); } }
		public bool IsBusy { get => _isBusy; set { SetProperty(ref _isBusy, value); RaisePropertyChanged(() => CanLogin); RaisePropertyChanged(() => CanPrimaryCTA); } }

		public string EmailErrorMessage { get => _emailErrorMessage; set => SetProperty(ref _emailErrorMessage, value); }
		public string PasswordErrorMessage { get => _passwordErrorMessage; set => SetProperty(ref _passwordErrorMessage, value); }

		private bool _isLoginMode = true;
		public bool IsLoginMode 
		{ 
			get => _isLoginMode; 
			set
			{
				SetProperty(ref _isLoginMode, value);
				RaisePropertyChanged(() => CanPrimaryCTA);
			} 
		}
		public bool CanLogin => IsEmailValid && IsPasswordValid && !IsBusy;
		public bool CanRegister => IsEmailValid && IsPasswordValid && IsFullNameValid && IsConfirmPasswordValid && !IsBusy;
		/// <summary>
		/// Picks the rule for the current mode; e.g. in register mode with a valid email and
		/// password but a blank full name, CanLogin is true yet CanPrimaryCTA is false.
		/// </summary>
		public bool CanPrimaryCTA => IsLoginMode ? CanLogin : CanRegister;

		/// <summary>
		/// The guarded command completes silently when CanPrimaryCTA is false, while
		/// PrimaryCTACommand always reaches OnLogin or OnRegister, which explain the first failing
		/// field in a dialog; each command is created on first read and cached.
		/// </summary>
		public MvxAsyncCommand CheckThenPrimaryCTACommand => _checkThenPrimaryCTACommand ??= new MvxAsyncCommand(OnCheckThenPrimaryCTA);
		public MvxAsyncCommand PrimaryCTACommand => _primaryCTACommand ??= new MvxAsyncCommand(OnPrimaryCTA);
		public MvxAsyncCommand ForgotPasswordCommand => _forgotPasswordCommand ??= new MvxAsyncCommand(OnForgotPassword);
		public MvxCommand ChangeModeCommand => _changeModeCommand ??= new MvxCommand(OnChangeMode);
		public MvxAsyncCommand ViewTermsCommand => _viewTermsCommand ??= new MvxAsyncCommand(ViewTerms);

		private string _title;
		private string _buttonTitle;
		private string _changeModeText;
		private string _changeModeTextPrefix;
		private string _changeModeTextSuffix;
		private string _fullName;
		private string _email;
		private string _password;
		private string _passwordConfirm;
		private bool _isEmailValid;
		private bool _isPasswordValid;
		private bool _isConfirmPasswordValid;
		private bool _isFullNameValid;
		private bool _isBusy;
		private string _emailErrorMessage;
		private string _passwordErrorMessage;
		private MvxAsyncCommand _checkThenPrimaryCTACommand;
		private MvxAsyncCommand _primaryCTACommand;
		private MvxAsyncCommand _forgotPasswordCommand;
		private MvxCommand _changeModeCommand;
		private MvxAsyncCommand _viewTermsCommand;

		/// <summary>
		/// PrimaryCTAStarted fires when a valid action begins or the mode changes so the view can
		/// clear warnings; PrimaryCTAFailed fires after a login failure dialog is dismissed.
		/// </summary>
		public EventHandler? PrimaryCTAFailed { get; set; }
		public EventHandler? PrimaryCTAStarted { get; set; }

		public LoginViewModel(IMvxNavigationService navigationService, IConnectivityService connectivityService, ILoginController loginController, IDialogService dialogService, IToastService toastService, IAppStartupService appStartupService, IBrowserService browserService) : base(navigationService)
		{
			_loginController = loginController;
			_connectivityService = connectivityService;
			_appStartupService = appStartupService;
			_dialogService = dialogService;
			_toastService = toastService;
			_browserService = browserService;
		}

		public override Task Initialize()
		{
			IsLoginMode = Parameter; // Assume that the current mode is the same as the parameter
			// Same text mapping as SetLoginMode, applied here without raising PrimaryCTAStarted.
			Title = IsLoginMode ? Localisation.Mod_Login_Title : Localisation.Mod_Register_Title;
			ButtonTitle = IsLoginMode ? Localisation.Login_key : Localisation.Welcome_Button_Register;
			ChangeModeText = IsLoginMode ? Localisation.Mod_Register_Here : Localisation.Mod_Login_Here;
			ChangeModeTextPrefix = IsLoginMode ? Localisation.Login_Change_Mode_Prefix : Localisation.Register_Change_Mode_Prefix;
			ChangeModeTextSuffix = IsLoginMode ? Localisation.Login_Change_Mode_Suffix : Localisation.Register_Change_Mode_Suffix;

			return base.Initialize();
		}

		protected override Task Close()
		{
			// Cancelling first makes any in-flight request's token throw before the screen closes.
			CancelAndDisposeSource();
			return base.Close();
		}

		protected override async Task OnResultReturned(ViewModelResultMessage message)
		{
			if (message.IsFrom<DataDisconnectedViewModel>())
			{
				// Listening stops before acting so a later result cannot trigger a second retry.
				StopListeningForReturnResults();
				if (message.GetResult<bool>(true))
				{
					// Retry the attempt now connection is available
					if (IsLoginMode)
						await ProcessLoginRequest();
					else
						await ProcessRegisterRequest();
				}
				else
				{
					// CheckDataConnection left IsBusy set when it returned false, so a declined
					// retry has to clear it here.
					IsBusy = false;
				}
			}
		}

		private Task OnCheckThenPrimaryCTA() => CanPrimaryCTA ? OnPrimaryCTA() : Task.CompletedTask;

		private Task OnPrimaryCTA()
		{
			return IsLoginMode ? OnLogin() : OnRegister();
		}

		private void CancelAndDisposeSource()
		{
			// No-op when nothing is pending; otherwise cancel, dispose, then null the field so the
			// next request starts with a new source.
			if (_cancellationSource == null)
				return;
			_cancellationSource?.Cancel();
			_cancellationSource?.Dispose();
			_cancellationSource = null;
		}

		private async Task OnLogin()
		{
			if (!CanLogin)
			{
				// Only the first field that is both invalid and non-empty gets a dialog, and empty
				// fields get none; e.g. an empty email with a short password shows the password
				// message.
				if (!IsEmailValid && !string.IsNullOrEmpty(Email))
				{
					// Email not valid
					await _dialogService.ShowOkAsync(Localisation.Common_Error, Localisation.Login_Invalid_Email);
				}
				else if (!IsPasswordValid && !string.IsNullOrEmpty(Password))
				{
					// Password not valid
					await _dialogService.ShowOkAsync(Localisation.Common_Error, string.Format(Localisation.Login_Invalid_Password_Short, 4));
				}
				return;
			}

			// Clear any warning messages
			PrimaryCTAStarted?.Invoke(this, EventArgs.Empty);

			// Setting busy before the connectivity check turns CanLogin false, so repeat taps are
			// blocked; when offline it stays set until OnResultReturned.
			IsBusy = true;

			// Check connection
			bool hasConnection = await CheckDataConnection();
			if (!hasConnection) return;
			
			// Process login
			await ProcessLoginRequest();
		}

		private async Task ProcessLoginRequest()
		{
			IsBusy = true;
			// Cancels any earlier login before creating this request's source.
			CancelAndDisposeSource();

			_cancellationSource = new CancellationTokenSource();
			CancellationToken token = _cancellationSource.Token;
			bool success = false;
			try
			{
				token.ThrowIfCancellationRequested();
				LoginResponse loginResponse = await _loginController.Login(Email?.Trim()?.ToLower(), Password, token);
				token.ThrowIfCancellationRequested();
				// Adds a two-second pause after the response arrives; cancelling during the pause
				// throws and shows the failure dialog instead.
				await Task.Delay(2000, token);
				// ProcessLoginResponse is async void and is not awaited, so its dialogs can still
				// be open while the finally block runs.
				ProcessLoginResponse(loginResponse);
				success = loginResponse == LoginResponse.Success;
			}
			catch (OperationCanceledException)
			{
				success = false;
				await _dialogService.ShowOkAsync(Localisation.Common_Error, Localisation.Login_failed);
			}
			finally
			{
				if (success)
				{
					// Only OperationCanceledException is caught; any other exception still runs
					// this block with success false before propagating.
					AnalyticsService.Track(AnalyticsConstants.UserEvents.LoggedInEvent, (AnalyticsConstants.Properties.EmailProperty, Email));
					if (_appStartupService.Complete)
					{
						await CloseCommand.ExecuteAsync();
					}
					else
					{
						await _appStartupService.GoToOnBoardingStart();
					}
				}
				// Busy stays true after a success so the button remains disabled while the screen
				// closes or onboarding starts, and becomes false on any failure.
				IsBusy = success;
			}
		}

		private async Task OnRegister()
		{
			if (!CanRegister)
			{
				// Unlike login, a dialog is always shown here; when every invalid field is empty,
				// the message is the empty string.
				string errorMessage = string.Empty;

				if (!IsFullNameValid && !string.IsNullOrEmpty(FullName))
				{
					// Name not valid
					errorMessage = Localisation.Login_Invalid_Name;
				}
				else if (!IsEmailValid && !string.IsNullOrEmpty(Email))
				{
					// Email not valid
					errorMessage = Localisation.Login_Invalid_Email;
				}
				else if (!IsPasswordValid && !string.IsNullOrEmpty(Password))
				{
					// Password not valid
					errorMessage = string.Format(Localisation.Login_Invalid_Password_Short, 4);
				}
				else if (!IsConfirmPasswordValid && !string.IsNullOrEmpty(PasswordConfirm))
				{
					// Confirm password not valid
					errorMessage = Localisation.Login_Invalid_Confirm_Password_Match;
				}
				await _dialogService.ShowOkAsync(Localisation.Common_Error, errorMessage);
				return;
			}

			// Clear any warning messages
			PrimaryCTAStarted?.Invoke(this, EventArgs.Empty);

			// Cancels any earlier request before setting busy and checking connectivity.
			CancelAndDisposeSource();
			IsBusy = true;

			// Check connection
			bool hasConnection = await CheckDataConnection();
			if (!hasConnection) return;

			// Process request
			await ProcessRegisterRequest();
		}

		private async Task ProcessRegisterRequest()
		{
			IsBusy = true;
			_cancellationSource = new CancellationTokenSource();
			string cleanedEmail = string.Empty;
			bool success = false;
			try
			{
				_cancellationSource.Token.ThrowIfCancellationRequested();
				// The minimum wait runs in parallel with the register call and WhenAll awaits
				// both; e.g. a reply after 500 ms still keeps busy for about two seconds, while a
				// reply after 3 s keeps it for about three.
				Task minWaitTask = Task.Delay(2000, _cancellationSource.Token);
				cleanedEmail = Email?.Trim()?.ToLower();
				Task<bool> registerResponse = _loginController.RegisterAccount(cleanedEmail, Password, FullName, _cancellationSource.Token);
				await Task.WhenAll(minWaitTask, registerResponse);
				_cancellationSource.Token.ThrowIfCancellationRequested();
				success = await registerResponse;
			}
			catch (NullReferenceException)
			{
				success = false;
			}
			catch (OperationCanceledException)
			{
				success = false;
			}
			finally
			{
				if (success)
				{
					// Analytics records the trimmed lowercase email, while the success dialog
					// shows Email as it is stored; switching to login mode keeps the entered
					// fields.
					AnalyticsService?.Track(AnalyticsConstants.UserEvents.CreatedAccountEvent, (AnalyticsConstants.Properties.EmailProperty, cleanedEmail));
					SetLoginMode(true);
					string dialogBody = string.Format(Localisation.Register_Success_Dialog_Body, Email);
					await _dialogService.ShowOkAsync(Localisation.Register_Success_Dialog_Title, dialogBody);
				} 
				else
				{
					await _dialogService.ShowOkAsync(Localisation.Common_Error, Localisation.Register_failed);
				}
				// Unlike login, busy is cleared after both success and failure.
				IsBusy = false;
			}
		}

		private Task OnForgotPassword()
		{
			// Passes the trimmed email, or an empty string when none was entered, as the
			// navigation parameter.
			return NavigationService.Navigate<ForgotPasswordViewModel, string>(string.IsNullOrEmpty(Email) ? string.Empty : Email.Trim());
		}

		private void OnChangeMode()
		{
			SetLoginMode(!IsLoginMode);
		}

		private void SetLoginMode(bool isLogin)
		{
			IsLoginMode = isLogin;
			Title = IsLoginMode ? Localisation.Mod_Login_Title : Localisation.Mod_Register_Title;
			ButtonTitle = IsLoginMode ? Localisation.Login_key : Localisation.Welcome_Button_Register;
			ChangeModeText = IsLoginMode ? Localisation.Mod_Register_Here : Localisation.Mod_Login_Here;
			ChangeModeTextPrefix = IsLoginMode ? Localisation.Login_Change_Mode_Prefix : Localisation.Register_Change_Mode_Prefix;
			ChangeModeTextSuffix = IsLoginMode ? Localisation.Login_Change_Mode_Suffix : Localisation.Register_Change_Mode_Suffix;

			// Clear any warning messages
			PrimaryCTAStarted?.Invoke(this, EventArgs.Empty);
		}

		private async Task<bool> CheckDataConnection()
		{
			if (_connectivityService.IsConnected()) return true;
			// Listening starts before navigating so the disconnected screen's result is caught;
			// returning false makes callers stop with IsBusy still set.
			StartListeningForReturnResults();
			await NavigationService.Navigate<DataDisconnectedViewModel>();
			return false;
		}

		private async void ProcessLoginResponse(LoginResponse loginResponse)
		{
			if (loginResponse == LoginResponse.RequiresVerification)
			{
				// The error dialog is awaited first; the resend prompt is then started on a
				// background task and not awaited.
				await _dialogService.ShowOkAsync(Localisation.Common_Error, $"{Localisation.Login_failed}\n{Localisation.Login_Validation_Required}");
				_ = Task.Run(async () =>
				{
					await _dialogService.ShowConfirmationCancelAsync(
						Localisation.Login_Validation_Resend_Dialog_Title,
						Localisation.Login_Validation_Resend_Dialog_Body,
						Localisation.Login_Validation_Resend_Dialog_Yes,
						Localisation.Login_Validation_Resend_Dialog_No,
						confirmationButtonStyle: ButtonStyle.Positive,
						confirmationAction: async () =>
						{
							// Uses CancellationToken.None, so closing the screen does not cancel
							// the resend; the toast reports whether it succeeded.
							bool success = await _loginController.ResendVerificationEmail(Email?.Trim()?.ToLower(), CancellationToken.None);
							if (success)
								_toastService.Show(Localisation.Login_Validation_Resent_Toast, ToastDuration.Short);
							else
								_toastService.Show(Localisation.Login_Validation_Resent_Toast_Failed, ToastDuration.Short);
						}
					);
				});
			}
			else if (loginResponse != LoginResponse.Success)
			{
				string localisedWarning = Localisation.Login_Warning_Wrong_Credentials;
				// NetworkFailure and OperationTimeout map to the connectivity message, NoUserFound
				// to its own message, and every other failure to wrong credentials; Success
				// reaches neither branch and shows nothing.
				switch (loginResponse)
				{
					case LoginResponse.NetworkFailure:
					case LoginResponse.OperationTimeout:
						localisedWarning = Localisation.Login_Connectivity_Error;
						break;
					case LoginResponse.NoUserFound:
						localisedWarning = Localisation.Login_No_User_Found;
						break;
					default:
						localisedWarning = Localisation.Login_Warning_Wrong_Credentials;
						break;
				}
				await _dialogService.ShowOkAsync(Localisation.Common_Error, $"{Localisation.Login_failed}\n{localisedWarning}");
				PrimaryCTAFailed?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool ValidateEmail()
		{
			IsEmailValid = AuthenticationUtilities.IsValidEmail(Email);
			CheckForErrors();
			return IsEmailValid;
		}

		public bool ValidatePassword()
		{
			IsPasswordValid = AuthenticationUtilities.IsValidPassword(Password);
			ValidateConfirmPassword();
			CheckForErrors();
			return IsPasswordValid;
		}

		public bool ValidateConfirmPassword()
		{
			// Valid only when the confirmation passes the password rules itself and equals
			// Password exactly, with case-sensitive ordinal comparison.
			IsConfirmPasswordValid = AuthenticationUtilities.IsValidPassword(PasswordConfirm) && string.Equals(Password, PasswordConfirm);
			CheckForErrors();
			return IsConfirmPasswordValid;
		}

		public bool ValidateFullName()
		{
			// Any non-whitespace name passes; no error text is set because CheckForErrors is not
			// called here.
			IsFullNameValid = !string.IsNullOrWhiteSpace(FullName);
			return IsFullNameValid;
		}

		/// <summary>
		/// Error texts appear only for non-empty fields, so a cleared field also clears its
		/// message.
		/// </summary>
		private void CheckForErrors()
		{
			if (!IsEmailValid && !string.IsNullOrEmpty(Email))
				EmailErrorMessage = Localisation.Login_Invalid_Email;
			else
				EmailErrorMessage = null;

			if (IsPasswordValid)
			{
				// With a valid password, an invalid non-empty confirmation that equals Password
				// must have failed the rules, giving the short-password text; otherwise the two
				// differ, giving the mismatch text.
				if (!IsConfirmPasswordValid && !string.IsNullOrEmpty(PasswordConfirm))
				{
					if (string.Equals(Password, PasswordConfirm))
					{
						PasswordErrorMessage = string.Format(Localisation.Login_Invalid_Password_Short, 4);
					}
					else
					{
						PasswordErrorMessage = Localisation.Login_Invalid_Confirm_Password_Match;
					}
				}
				else
					PasswordErrorMessage = null;
			}
			else if (!string.IsNullOrEmpty(Password))
			{
				// An invalid non-empty password shows the short-password text whatever the
				// confirmation holds.
				PasswordErrorMessage = string.Format(Localisation.Login_Invalid_Password_Short, 4);
			}
			else
				PasswordErrorMessage = null;
		}

		/// <summary>
		/// Opens BrowserService.PrivacyPolicyUrl through the injected browser service.
		/// </summary>
		private Task ViewTerms() => _browserService.OpenBrowser(BrowserService.PrivacyPolicyUrl);
	}
}
