/*
 * Drives the main settings screen. It builds a fixed list of rows, most of which navigate to
 * another settings screen, and keeps a logo row in step with the user's saved logo image. The logo
 * path is first checked on disk in Initialize. After that it changes either through the result
 * returned from the image editing screen or through a LogoDeletedMessage from the messenger. The
 * logo row reads LogoPath through a delegate and is told to reload on every change, and
 * LogoDidChange is raised so the view can react. The messenger subscription is made in Start and
 * released in ViewDestroy once the view is finishing.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.Imaging;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Factories;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Logging;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class SettingsViewModel : BaseViewModel
    {
        readonly IUserAccountController _accountController;
        readonly ISettingsFactory _settingsFactory;
        readonly IMvxMessenger _messenger;
        readonly IFileSystem _fileSystem;
        readonly IImageCacheService _imageCacheService;
        /// <summary>
        /// Held in a field because disposing the token is what ends the LogoDeletedMessage
        /// subscription.
        /// </summary>
        MvxSubscriptionToken _logoDeletedToken;
        /// <summary>
        /// Created in LoadSettings and null before that; the LogoPath setter tolerates the null.
        /// </summary>
        SettingsItemLogo _logoSettingsItem;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        public bool IsPicking
        {
            get => _isPicking;
            set => SetProperty(ref _isPicking, value);
        }
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        public string LogoPath
        {
            get => _logoPath;
            set
            {
                SetProperty(ref _logoPath, value);
                // This runs on every assignment, even when SetProperty finds the value unchanged.
                // During Initialize the row does not exist yet, so the call is skipped.
                _logoSettingsItem?.ReloadData(true);
            }
        }

        BravodexObservableCollection<BaseSettingsItem> _settings = new BravodexObservableCollection<BaseSettingsItem>();
        public BravodexObservableCollection<BaseSettingsItem> Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        bool _logoDidChange;
        public bool LogoDidChange
        {
            get => _logoDidChange;
            set
            {
                // Unlike SetProperty, this raises the change on every assignment, so setting it to
                // true a second time still notifies the view.
                _logoDidChange = value;
                RaisePropertyChanged(() => LogoDidChange);
            }
        }

        public SettingsViewModel(IUserAccountController accountController, ISettingsFactory settingsFactory, IFileSystem fileSystem, IImageCacheService imageCacheService, IMvxMessenger messenger, IMvxNavigationService navigationService) : base(navigationService)
        {
            _accountController = accountController;
            _settingsFactory = settingsFactory;
            _fileSystem = fileSystem;
            _messenger = messenger;
            _imageCacheService = imageCacheService;
        }

        public override Task Initialize()
        {
            Title = Localisation.Settings_Title;

            string logoPath = GetLogoPath();
            // Only an existing file counts as a logo; otherwise LogoPath is null. It is set before
            // LoadSettings, so the logo row reads the right value when it is first built.
            LogoPath = File.Exists(logoPath) ? logoPath : null;
            LoadSettings();

            return base.Initialize();
        }
        public override void Start()
        {
            base.Start();
            // The null check keeps repeated Start calls from adding a second handler.
            if (_logoDeletedToken == null)
                _logoDeletedToken = _messenger.Subscribe<LogoDeletedMessage>(HandleLogoChange);
        }
        async void HandleLogoChange(LogoDeletedMessage message)
        {
            // The cache is invalidated for the path still held, before LogoPath is replaced.
            await _imageCacheService.InvalidateCacheAsync(LogoPath);
            // A null message or an empty path clears the logo; any other path becomes the new logo
            // path.
            if (string.IsNullOrEmpty(message?.LogoPath))
                LogoPath = null;
            else
                LogoPath = message.LogoPath;
            LogoDidChange = true;
        }
        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            // Only a finishing view drops the subscription, so a view that is destroyed and
            // recreated keeps it. Resetting the field to null lets a later Start subscribe again.
            if (viewFinishing)
            {
                _logoDeletedToken?.Dispose();
                _logoDeletedToken = null;
            }
        }
        public override void ViewAppeared()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedSettingsEvent);

            base.ViewAppeared();
        }
        BaseSettingsItem CreateSeparator() => _settingsFactory.CreateSeparator();
        BaseSettingsItem CreateTitle(string title) => new SettingsItemTitle(title);
        BaseSettingsItem CreateFooter() => new SettingsItemAppVersionFooter();
        /// <summary>
        /// Each row factory passes one of the lazily created command properties below, so the row
        /// and the property share the same command instance.
        /// </summary>
        SettingsItemCommand CreateMeasuringUnitsCommand() => _settingsFactory.CreateIconCommand(SettingsIcon.MeasuringUnits, Localisation.Settings_Title_Measuring_Units, Localisation.Settings_Subtitle_Measuring_Units, MeasuringUnitsCommand);
        SettingsItemCommand CreateMeasurementOptionsCommand() => _settingsFactory.CreateIconCommand(SettingsIcon.MeasuringOptions, Localisation.Settings_Title_Measuring_Options, Localisation.Settings_Subtitle_Measuring_Options, MeasuringOptionsCommand);
        SettingsItemCommand CreateDisplayOptionsCommand() => _settingsFactory.CreateIconCommand(SettingsIcon.AppSettings, Localisation.Settings_Title_Display_Options, Localisation.Settings_Subtitle_Display_Options, DisplayOptionsCommand);
        SettingsItemCommand CreateAccountDeviceManagementCommand() => _settingsFactory.CreateIconCommand(SettingsIcon.ProfileLoggedIn, Localisation.Settings_Title_Account_Device_Management, Localisation.Settings_Subtitle_Account_Device_Management, AccountDeviceManagementCommand);
        SettingsItemCommand CreateSendSupportCommand() => _settingsFactory.CreateIconCommand(SettingsIcon.EmailAttachment, Localisation.Settings_Title_Contact_Support, Localisation.Settings_Subtitle_Contact_Support, EmailSupportCommand);
        SettingsItemCommand CreateTellAFriendCommand() => _settingsFactory.CreateIconCommand(SettingsIcon.TellAFriend, Localisation.Settings_Title_Tell_A_Friend, Localisation.Settings_Subtitle_Tell_A_Friend, ViewTellAFriendCommand);
        SettingsItemCommand CreateDeveloperOptionsCommand() => _settingsFactory.CreateIconCommand(SettingsIcon.Developer, Localisation.Settings_Title_Developer_Options, Localisation.Settings_Subtitle_Developer_Options, DeveloperOptionsCommand);
        SettingsItemCommand CreateAppInfoCommand() => _settingsFactory.CreateIconCommand(SettingsIcon.AppInfo, Localisation.Settings_Title_App_Info, Localisation.Settings_Subtitle_App_Info, ViewAppInfoCommand);

        /// <summary>
        /// Clear runs first, so rebuilding never duplicates rows. Rows come in this order: the logo
        /// row, seven navigation rows, developer options only when the feature toggle is on, then a
        /// separator and the app version footer.
        /// </summary>
        void LoadSettings()
        {
            // The logo row gets a delegate rather than the path itself, so each reload reads the
            // current LogoPath. The email comes from the current user and is null when there is
            // none.
            _logoSettingsItem = new SettingsItemLogo(_accountController.CurrentUser?.Email, AddLogoCommand, () => LogoPath);

            Settings.Clear();
            Settings.Add(_logoSettingsItem);
            Settings.Add(CreateMeasuringUnitsCommand());
            Settings.Add(CreateMeasurementOptionsCommand());
            Settings.Add(CreateDisplayOptionsCommand());
            Settings.Add(CreateAccountDeviceManagementCommand());
            Settings.Add(CreateSendSupportCommand());
            Settings.Add(CreateTellAFriendCommand());
            Settings.Add(CreateAppInfoCommand());
            if (FeatureToggle.ShowDeveloperOptions)
                Settings.Add(CreateDeveloperOptionsCommand());
            Settings.Add(CreateSeparator());
            Settings.Add(CreateFooter());
        }
        IMvxAsyncCommand _measuringUnitsCommand;
        IMvxAsyncCommand _measuringOptionsCommand;
        IMvxAsyncCommand _displayOptionsCommand;
        IMvxAsyncCommand _accountDeviceManagementCommand;
        IMvxAsyncCommand _emailSupportCommand;
        IMvxAsyncCommand _viewTellAFriendCommand;
        IMvxAsyncCommand _viewAppInfoCommand;
        IMvxAsyncCommand _developerOptionsCommand;
        IMvxAsyncCommand _addLogoCommand;
        /// <summary>
        /// Each command is created on first read and cached in its field, so later reads return the
        /// same object.
        /// </summary>
        public IMvxAsyncCommand MeasuringUnitsCommand => _measuringUnitsCommand ?? (_measuringUnitsCommand = new MvxAsyncCommand(OnMeasuringUnits));
        public IMvxAsyncCommand MeasuringOptionsCommand => _measuringOptionsCommand ?? (_measuringOptionsCommand = new MvxAsyncCommand(OnMeasuringOptions));
        public IMvxAsyncCommand DisplayOptionsCommand => _displayOptionsCommand ?? (_displayOptionsCommand = new MvxAsyncCommand(OnDisplayOptions));
        public IMvxAsyncCommand AccountDeviceManagementCommand => _accountDeviceManagementCommand ?? (_accountDeviceManagementCommand = new MvxAsyncCommand(OnDeviceAccountManagement));
        public IMvxAsyncCommand EmailSupportCommand => _emailSupportCommand ?? (_emailSupportCommand = new MvxAsyncCommand(OnEmailSupport));
        public IMvxAsyncCommand ViewTellAFriendCommand => _viewTellAFriendCommand ?? (_viewTellAFriendCommand = new MvxAsyncCommand(OnViewTellAFriend));
        public IMvxAsyncCommand ViewAppInfoCommand => _viewAppInfoCommand ?? (_viewAppInfoCommand = new MvxAsyncCommand(OnViewAppInfo));
        public IMvxAsyncCommand DeveloperOptionsCommand => _developerOptionsCommand ?? (_developerOptionsCommand = new MvxAsyncCommand(OnDeveloperOptions));
        public IMvxAsyncCommand AddLogoCommand => _addLogoCommand ?? (_addLogoCommand = new MvxAsyncCommand(OnAddLogoCommand));

        /// <summary>
        /// Each handler only navigates to its screen. The logo flow is the only one here that
        /// listens for a returned result.
        /// </summary>
        Task OnMeasuringUnits() => NavigationService.Navigate<MeasuringUnitsViewModel>();
        Task OnMeasuringOptions() => NavigationService.Navigate<MeasuringOptionsViewModel>();
        Task OnDisplayOptions() => NavigationService.Navigate<AppDeviceSettingsViewModel>();
        Task OnDeviceAccountManagement() => NavigationService.Navigate<AccountAndDeviceManagementViewModel>();
        Task OnEmailSupport() => NavigationService.Navigate<SupportEmailViewModel>();
        Task OnViewTellAFriend() => NavigationService.Navigate<TellAFriendViewModel>();
        Task OnViewAppInfo() => NavigationService.Navigate<AppInfoViewModel>();
        Task OnDeveloperOptions() => NavigationService.Navigate<DeveloperOptionsViewModel>();

        protected override Task OnResultReturned(ViewModelResultMessage message)
        {
            // Only results from the image editing screen are handled; all others pass through with
            // no effect.
            if (message.IsFrom<ImageEditViewModel>())
            {
                // Listening stops as soon as that result arrives, pairing with the
                // StartListeningForReturnResults call in OnAddLogoCommand.
                StopListeningForReturnResults();

                if (message.GetResult<bool>(true))
                {
                    // On a true result, the path is taken from the parameters returned with it. If
                    // those parameters are missing, LogoPath becomes null.
                    LogoPath = message.GetParameters<ImageEditViewModelParameter>()?.DestinationPath;
                    LogoDidChange = true;
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.SavedNewLogo);
                }
                else
                {
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.CancelledLogoEdit);
                }
            }

            return Task.CompletedTask;
        }

        Task OnAddLogoCommand()
        {
            // Listening starts before navigating, so the editor's result is received when it
            // returns.
            StartListeningForReturnResults();
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedLogoEdit);
            // The editor is given the path from GetLogoPath, the same one Initialize checks on
            // disk.
            return NavigationService.Navigate<ImageEditViewModel, ImageEditViewModelParameter>(ImageEditViewModelParameter.Create(GetLogoPath()));
        }

        /// <summary>
        /// The path is the current account's LogoName under the file system's storage folder, so it
        /// changes with the account.
        /// </summary>
        private string GetLogoPath() => Path.Combine(_fileSystem.StoragePath, _accountController.LogoName);
        bool _isBusy;
        bool _isPicking;
        string _title;
        string _logoPath;
    }
}
