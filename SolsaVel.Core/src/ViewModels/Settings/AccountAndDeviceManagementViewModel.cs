/*
 * Builds the account and device management settings screen and runs its actions. GenerateSettings
 * turns controller state into a flat list of setting rows, each bound to one of the lazily created
 * commands below. The base class fills Settings from that list on Initialize, and ReloadSettings
 * refreshes the rows after a change. Choosing a device first records whether a module is present;
 * when that screen returns, OnResultReturned compares against the record to decide whether the row
 * list must be rebuilt. The other commands confirm with a dialog before logging out, resetting
 * stored settings or writing a backup to the export path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Account;
using SolsaVel.Core.ViewModels.AppStartup;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.ViewModels.Settings;

public class AccountAndDeviceManagementViewModel : BaseSettingsViewModel
{
	/// <summary>
	/// Signed-in state is read from the account controller on every access, so OnProfile sees a
	/// login or logout made elsewhere.
	/// </summary>
	bool IsSignedIn => _accountController.CurrentUser != null;

	private readonly IMvxMessenger _messengerService;
	private readonly IDialogService _dialogService;
	private readonly IToastService _toastService;
	private readonly ITutorialService _tutorialService;

	private readonly ILoginController _loginController;
	private readonly IUserAccountController _accountController;
	private readonly ICalnoFen _deviceController;

	private readonly IFileService _fileService;
	private readonly IFileSystem _fileSystem;
	private readonly IPreferencesService _preferencesService;
	private readonly IExportService _exportService;

	private readonly IThemeService _themeService;

	private IMvxAsyncCommand _profileCommand;
	private IMvxAsyncCommand _selectBravodexCommand;
	private IMvxAsyncCommand _deviceDetailsCommand;
	private IMvxAsyncCommand _registerBravodexCommand;
	private IMvxCommand<int> _toggleAnalyticsCommand;
	private IMvxCommand _backupCommand;
	private IMvxCommand _resetDefaultSettingsCommand;
	private IMvxCommand _deleteAccountCommand;

	/// <summary>
	/// Each command is created on first read and cached in its field, so bindings always get the
	/// same instance.
	/// </summary>
	public IMvxAsyncCommand ProfileCommand =>
		_profileCommand ?? (_profileCommand = new MvxAsyncCommand(OnProfile));

	public IMvxAsyncCommand SelectBravodexCommand =>
		_selectBravodexCommand ?? (_selectBravodexCommand = new MvxAsyncCommand(OnSelectBravodex));

	/// <summary>
	/// The details command can only execute while a current module exists. Separately, its list row
	/// is left out when HasBravodexModule is false.
	/// </summary>
	public IMvxAsyncCommand DeviceDetailsCommand =>
		_deviceDetailsCommand ?? (_deviceDetailsCommand = new MvxAsyncCommand(OnDeviceDetails, () => _deviceController.CurrentModule() != null));

	public IMvxAsyncCommand RegisterBravodexCommand =>
		_registerBravodexCommand ?? (_registerBravodexCommand = new MvxAsyncCommand(OnRegisterBravodex));

	public IMvxCommand<int> ToggleAnalyticsCommand =>
		_toggleAnalyticsCommand ?? (_toggleAnalyticsCommand = new MvxCommand<int>(OnToggleAnalyticsCommand));

	public IMvxCommand BackupCommand =>
		_backupCommand ?? (_backupCommand = new MvxAsyncCommand(OnBackupCommand));

	public IMvxCommand ResetDefaultSettingsCommand =>
		_resetDefaultSettingsCommand ?? (_resetDefaultSettingsCommand = new MvxAsyncCommand(OnResetDefaultSettingsCommand));

	public IMvxCommand DeleteAccountCommand => _deleteAccountCommand ??
											   (_deleteAccountCommand = new MvxAsyncCommand(OnDeleteAccountCommand));

	/// <summary>
	/// Records HasBravodexModule just before navigating to device selection. OnResultReturned
	/// compares against it to tell whether the device preferences row must appear or disappear.
	/// </summary>
	bool _hasModule = false;

	public AccountAndDeviceManagementViewModel(
	IMvxMessenger messengerService,
	IDialogService dialogService,
	IToastService toastService,
	ITutorialService tutorialService,
	ILoginController loginController,
	IUserAccountController accountController,
	ICalnoFen deviceController,
	IFileService fileService,
	IFileSystem fileSystem,
	IExportService exportService,
	IPreferencesService preferencesService,
	IThemeService themeService,
	IMvxNavigationService navigationService) : base(navigationService)
	{
		_messengerService = messengerService;
		_dialogService = dialogService;
		_toastService = toastService;
		_tutorialService = tutorialService;

		_loginController = loginController;
		_accountController = accountController;
		_deviceController = deviceController;

		_fileService = fileService;
		_fileSystem = fileSystem;
		_exportService = exportService;
		_preferencesService = preferencesService;

		_themeService = themeService;
	}

	public override Task Initialize()
	{
		Title = Localisation.Account_And_Device_Management_Title;

		return base.Initialize();
	}

	public override void ViewAppeared()
	{
		AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedAccountAndDeviceManagementMenuEvent);

		base.ViewAppeared();
	}

	/// <summary>
	/// Row order here is the on-screen order. The value and index lambdas are evaluated again on
	/// each reload. The logout subtitle is formatted once, here, so it keeps the email that was
	/// current when the list was built. With no user the email argument is null, and string.Format
	/// writes it as empty text.
	/// </summary>
	protected override List<BaseSettingsItem> GenerateSettings()
	{
		List<BaseSettingsItem> settings = new List<BaseSettingsItem>()
		{
			new SettingsItemTitle(Localisation.Account_And_Device_Management_Device_Title),
			new SettingsItemValueCommand(Localisation.Account_And_Device_Management_Device_Menu_Title,
										 () => _deviceController.CurrentModule()?.DisplayName,
										 SelectBravodexCommand,
										 true),
			_deviceController.HasBravodexModule() ? new SettingsItemValueCommand(Localisation.Account_And_Device_Management_Device_Prefs_Title,
																				null,
																				DeviceDetailsCommand,
																				true)
																			: null,
			new SettingsItemSeparator(),
			new SettingsItemTitle(Localisation.Account_And_Device_Management_Account_Title),
			new SettingsItemSubmenu(Localisation.App_Device_Settings_Toggle_Analytics_Title,
									() => GetYesNoString(AppDeviceSettings.AnalyticsEnabled),
									OpenSubmenuFunction,
									true,
									[
										new SettingsItemMultiOption(_yesNoOptions,
																	() => GetYesNoIndex(AppDeviceSettings.AnalyticsEnabled),
																	ToggleAnalyticsCommand,
																	true),
										new SettingsItemSubtitle(Localisation.App_Device_Settings_Toggle_Analytics_Subtitle)
									]),
			new SettingsItemCommand(Localisation.App_Device_Settings_Backup_Title,
									Localisation.App_Device_Settings_Backup_Subtitle,
									BackupCommand,
									true),
			new SettingsItemCommand(Localisation.Settings_Title_Logout,
									string.Format(Localisation.Settings_Subtitle_Logout, _accountController.CurrentUser?.Email),
									ProfileCommand,
									true),
			new SettingsItemCommand(Localisation.App_Device_Settings_Reset_Title,
									Localisation.App_Device_Settings_Reset_Subtitle,
									ResetDefaultSettingsCommand,
									true),
			new SettingsItemCommand(Localisation.App_Device_Settings_Delete_Account_Title,
									Localisation.App_Device_Settings_Delete_Account_Subtitle,
									DeleteAccountCommand,
									true)
		};

		// Removes the null left by the conditional device preferences row, so a list without a
		// module has one row fewer rather than an empty entry.
		return settings.Where(x => x != null).ToList();
	}

	/// <summary>
	/// Only results from device selection are handled. If module presence changed, for example no
	/// module before and one after, the preferences row must be added, so the whole list is
	/// regenerated and Settings is raised. In both cases the rows then reload, so the device name
	/// shown picks up the newly selected module.
	/// </summary>
	protected override async Task OnResultReturned(ViewModelResultMessage message)
	{
		if (message.IsFrom<SelectBravodexDeviceViewModel>())
		{
			if (_deviceController.HasBravodexModule() != _hasModule)
			{
				Settings.Clear();
				Settings.AddRange(GenerateSettings());
				await RaisePropertyChanged(() => Settings);
			}

			ReloadSettings();
		}
	}

	void OnAccountStatusChanged(object sender, EventArgs e) => ReloadSettings();

	/// <summary>
	/// Result listening and the module record must be set before navigating, because the returning
	/// result reaches OnResultReturned, which depends on both.
	/// </summary>
	Task OnSelectBravodex()
	{
		StartListeningForReturnResults();

		_hasModule = _deviceController.HasBravodexModule();

		return NavigationService.Navigate<SelectBravodexDeviceViewModel>();
	}

	Task OnDeviceDetails() => NavigationService.Navigate<BravodexDeviceDetailsViewModel, BravodexModule>(_deviceController.CurrentModule());

	Task OnRegisterBravodex() => NavigationService.Navigate<RegisterBravodexDeviceViewModel>();

	/// <summary>
	/// option is an index into _yesNoOptions, where 0 is Yes and 1 is No. Convert.ToBoolean maps 0
	/// to false and any non-zero value to true. After the negation, 0 enables analytics and 1
	/// disables it, mirroring GetYesNoIndex.
	/// </summary>
	void OnToggleAnalyticsCommand(int option)
	{
		AppDeviceSettings.AnalyticsEnabled = !Convert.ToBoolean(option);

		ReloadSettings();
	}

	/// <summary>
	/// When signed in, logout must be confirmed first. Otherwise the login screen is opened with
	/// true as its parameter.
	/// </summary>
	async Task OnProfile()
	{
		if (IsSignedIn)
		{
			// Only the dialog's positive callback sets this flag, and the flag is checked after
			// the awaited dialog returns. Cancelling or dismissing leaves it false, so nothing
			// happens.
			bool shouldLogOut = false;

			await _dialogService.ShowConfirmationCancelAsync(Localisation.dialog_logout_title,
															 Localisation.dialog_logout_body,
															 Localisation.Yes_key,
															 Localisation.No_key,
															 DialogIcon.None,
															 () =>
															 {
																 shouldLogOut = true;

																 return Task.CompletedTask;
															 },
															 null,
															 Orientation.Vertical,
															 false,
															 ButtonStyle.Positive);

			if (shouldLogOut)
			{
				// The email is tracked before Logout, while CurrentUser still holds the user.
				AnalyticsService.Track(AnalyticsConstants.UserEvents.LoggedOutEvent, (AnalyticsConstants.Properties.EmailProperty, _accountController?.CurrentUser?.Email));

				await _loginController.Logout();
				await NavigationService.Navigate<WelcomeViewModel>();
			}
		}
		else
		{
			await NavigationService.Navigate<LoginViewModel, bool>(true);
		}
	}

	/// <summary>
	/// The reset runs only from the confirm callback. The cancel action is null, so cancelling does
	/// nothing.
	/// </summary>
	Task OnResetDefaultSettingsCommand() => _dialogService.ShowConfirmationCancelAsync(Localisation
		.App_Device_Settings_Reset_Dialog_Title,
		Localisation.App_Device_Settings_Reset_Dialog_Body,
		Localisation.App_Device_Settings_Reset_Dialog_Confirm,
		Localisation.Cancel_key,
		DialogIcon.None,
		() =>
		{
			OnResetDefaultSettings();

			return Task.CompletedTask;
		},
		null,
		Orientation.Vertical,
		false,
		ButtonStyle.Positive);

	async Task OnDeleteAccountCommand()
	{
		await NavigationService.Navigate<AccountDeletionViewModel>();
	}

	/// <summary>
	/// Restores the four settings groups to their defaults, reapplies the theme, shows a toast and
	/// refreshes the visible rows. sendMessages controls whether listeners are told about the unit
	/// and measurement tip changes; the toast and reload happen either way.
	/// </summary>
	public void OnResetDefaultSettings(bool sendMessages = true)
	{
		AppDeviceSettings.Reset();
		DeveloperSettings.Reset();

		MeasurementModeOptionSettings.Reset();
		MeasuringUnitsSettings.Reset();

		_themeService.ApplyTheme();

		_toastService.Show(Localisation.App_Device_Settings_Reset_Toast_Complete, ToastDuration.Short);

		ReloadSettings();

		if (sendMessages)
		{
			_messengerService.Publish(new MeasuringUnitsChangedMessage(this));
			_messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
		}
	}

	/// <summary>
	/// The backup runs only after confirmation. The busy flag stays set until both the export task
	/// and a two-second delay have finished.
	/// </summary>
	async Task OnBackupCommand()
	{
		bool shouldBackup = false;

		await _dialogService.ShowConfirmationCancelAsync(Localisation.App_Device_Settings_Backup_Dialog_Title,
		Localisation.App_Device_Settings_Backup_Dialog_Body,
		Localisation.App_Device_Settings_Backup_Dialog_Backup_Button,
		Localisation.Common_Cancel,
		DialogIcon.None,
		() =>
		{
			shouldBackup = true;

			return Task.CompletedTask;
		},
		null,
		Orientation.Vertical,
		false,
		ButtonStyle.Positive);

		if (!shouldBackup) return;

		IsBusy = true;
		var tasks = new Task[2];

		tasks[0] = Task.Run(() => Task.Delay(2000));  // Make sure the busy indication shows for at least 2 seconds, in case the files are exported faster.
		// Any exception from the export steps is caught and logged inside this task. Task.WhenAll
		// below therefore completes normally and IsBusy is cleared. A failed backup shows up only
		// in the log.
		tasks[1] = Task.Run(async () =>
		{
			try
			{
				Logger.Singleton.Info(nameof(AccountAndDeviceManagementViewModel), "Starting Backup Process");

				await _fileService.Initialize();

				// The export directory is reset before anything is written to it, so the settings
				// file and the logo must be saved after this call.
				_exportService.ResetDirectory();

				Logger.Singleton.Info(nameof(AccountAndDeviceManagementViewModel), $"Saving Settings mCgf");

				await _preferencesService.Save("Settings.mCfg", _fileSystem.ExportPath);

				Logger.Singleton.Info(nameof(AccountAndDeviceManagementViewModel), $"Saving Settings mCgf - Done");

				var logoPath = Path.Combine(_fileSystem.StoragePath, _accountController.LogoName);

				// copy over the logo if there is one
				if (File.Exists(logoPath))
				{
					Logger.Singleton.Info(nameof(AccountAndDeviceManagementViewModel), $"Saving Account Logo");

					// Overwrite is true, so a logo already in the export path is replaced instead
					// of the copy throwing.
					File.Copy(logoPath, Path.Combine(_fileSystem.ExportPath, _accountController.LogoName), true);
					
					Logger.Singleton.Info(nameof(AccountAndDeviceManagementViewModel), $"Saving Account Logo - Done");
				}

				Logger.Singleton.Info(nameof(AccountAndDeviceManagementViewModel), $"Getting all files for export");

				var allFiles = await _fileService.GetAllFiles();
				var filesToExport = new List<LoadResult>();

				Logger.Singleton.Info(nameof(AccountAndDeviceManagementViewModel), $"Found {allFiles.Count} total file(s) to backup");

				// Files are loaded one at a time, in the order GetAllFiles returns them. Every
				// loaded result is collected and passed on to the export.
				foreach (var result in allFiles)
				{
					var loadedFile = await _fileService.Load(result, true);

					filesToExport.Add(loadedFile);
				}

				Logger.Singleton.Info(nameof(AccountAndDeviceManagementViewModel), $"Loaded {allFiles.Count} total file(s) ready to backup");


				await _exportService.ExportAllMeasurements(filesToExport);

			}
			catch (TaskCanceledException)
			{
				Logger.Singleton.Warn(nameof(AccountAndDeviceManagementViewModel), "Backup generation was cancelled.");
			}
			catch (Exception e)
			{
				Logger.Singleton.Error(nameof(AccountAndDeviceManagementViewModel), "Exception generating Backup " + e.Message);
				Logger.Singleton.LogException(e);
			}
		});

		await Task.WhenAll(tasks);
		IsBusy = false;
	}
}
