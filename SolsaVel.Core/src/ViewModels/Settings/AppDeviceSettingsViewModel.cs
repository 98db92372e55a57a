/*
 * Backs the display-options settings screen. It builds a list of setting rows and gives each row a
 * lambda that reads its current value from the static stores AppDeviceSettings,
 * MeasurementModeOptionSettings or CoachSettings. User changes arrive through lazily created
 * commands. Each handler writes the new value to its store, calls ReloadData on every row, and
 * then notifies the rest of the app through the messenger or the ThemeChanged event. The row list
 * is built by whichever of Initialize or ViewAppeared first gets past the build checks, and it is
 * not rebuilt while it holds items. Changing the app language needs a confirmation dialog and ends
 * by navigating to the multi-path measurement screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Locale;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace SolsaVel.Core.ViewModels.Settings
{
    /// <summary>
    /// Screen-level view model; the rows it exposes in Settings are the only way its commands reach
    /// the user, because GenerateSettings passes each command to its row.
    /// </summary>
    public class AppDeviceSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Always reports false; nothing in this class ever sets a busy state.
        /// </summary>
        public bool IsBusy
        {
            get => false;
        }

        private readonly IMvxMessenger _messengerService;

        private readonly IDialogService _dialogService;

        /// <summary>
        /// Every command backing field starts null and is filled on the first read of its property.
        /// After that, each read returns the same instance, so a row and any later binding share
        /// one command object.
        /// </summary>
        private IMvxCommand<int> _themeCommand;

        /// <summary>
        /// Receives the chosen option as an int; OnThemeCommand compares it with the stored theme
        /// before acting, so picking the current theme does nothing.
        /// </summary>
        public IMvxCommand<int> ThemeCommand
        {
            get => _themeCommand ?? (_themeCommand = new MvxCommand<int>(OnThemeCommand));
        }

        private IMvxCommand<int> _dimensionLabelSizeCommand;

        public IMvxCommand<int> DimensionLabelSizeCommand
        {
            get => _dimensionLabelSizeCommand ?? (_dimensionLabelSizeCommand = new MvxCommand<int>(OnDimensionLabelSizeCommand));
        }

        /// <summary>
        /// The toggle commands take no argument; their handlers invert the stored flag instead of
        /// receiving the new value.
        /// </summary>
        private IMvxCommand _toggleShowModulesCommand;

        public IMvxCommand ToggleShowModulesCommand
        {
            get => _toggleShowModulesCommand ?? (_toggleShowModulesCommand = new MvxCommand(OnToggleShowModulesCommand));
        }

        private IMvxCommand _toggleWarningBannerCommand;

        public IMvxCommand ToggleWarningBannerCommand
        {
            get => _toggleWarningBannerCommand ?? (_toggleWarningBannerCommand = new MvxCommand(OnToggleWarningBannerCommand));
        }
        private IMvxCommand _toggleAllTipsCommand;

        public IMvxCommand ToggleAllTipsCommand
        {
            get => _toggleAllTipsCommand ?? (_toggleAllTipsCommand = new MvxCommand(OnToggleAllTipsCommand));
        }

        private IMvxCommand _toggleTipRotateCommand;

        public IMvxCommand ToggleTipRotateCommand
        {
            get => _toggleTipRotateCommand ?? (_toggleTipRotateCommand = new MvxCommand(OnToggleTipRotateCommand));
        }

        private IMvxCommand _toggleTipSmallErrorCommand;

        public IMvxCommand ToggleTipSmallErrorCommand
        {
            get => _toggleTipSmallErrorCommand ?? (_toggleTipSmallErrorCommand = new MvxCommand(OnToggleTipSmallErrorCommand));
        }

        private IMvxCommand _toggleTipSquareUpCommand;

        public IMvxCommand ToggleTipSquareUpCommand
        {
            get => _toggleTipSquareUpCommand ?? (_toggleTipSquareUpCommand = new MvxCommand(OnToggleTipSquareUpCommand));
        }

        private IMvxCommand _toggleTipSupportCommand;

        public IMvxCommand ToggleTipSupportCommand
        {
            get => _toggleTipSupportCommand ?? (_toggleTipSupportCommand = new MvxCommand(OnToggleTipSupportCommand));
        }

        private IMvxCommand _toggleTipIncAccuracyCommand;

        public IMvxCommand ToggleTipIncreaseAccuracyCommand
        {
            get => _toggleTipIncAccuracyCommand ?? (_toggleTipIncAccuracyCommand = new MvxCommand(OnToggleTipIncAccuracyCommand));
        }

        private IMvxCommand _toggleTipChangePathTypeCommand;

        public IMvxCommand ToggleTipChangePathTypeCommand
        {
            get => _toggleTipChangePathTypeCommand ?? (_toggleTipChangePathTypeCommand = new MvxCommand(OnToggleTipChangePathTypeCommand));
        }

        private IMvxCommand _toggleTipVeryLargeErrorCommand;

        public IMvxCommand ToggleTipVeryLargeErrorCommand
        {
            get => _toggleTipVeryLargeErrorCommand ?? (_toggleTipVeryLargeErrorCommand = new MvxCommand(OnToggleTipVeryLargeErrorCommand));
        }

        /// <summary>
        /// Flips the smooth-trace flag and, like the other display toggles, announces it with
        /// MeasuringUnitsChangedMessage.
        /// </summary>
        private IMvxCommand _traceSmoothCurveSelectedCommand;

        public IMvxCommand TraceSmoothCurveSelectedCommand
        {
            get => _traceSmoothCurveSelectedCommand ?? (_traceSmoothCurveSelectedCommand = new MvxCommand(OnTraceSmoothCurveSelectedCommand));
        }

        /// <summary>
        /// The int is compared with the stored circle display value, so re-selecting the current
        /// choice publishes nothing.
        /// </summary>
        private IMvxCommand<int> _circleDisplayCommand;

        public IMvxCommand<int> CircleDisplayCommand
        {
            get => _circleDisplayCommand ?? (_circleDisplayCommand = new MvxCommand<int>(OnCircleDisplayCommand));
        }

        private IMvxCommand<int> _arcDisplayCommand;

        public IMvxCommand<int> ArcDisplayCommand
        {
            get => _arcDisplayCommand ?? (_arcDisplayCommand = new MvxCommand<int>(OnArcDisplayCommand));
        }

        /// <summary>
        /// The property name differs from its handler, OnCircleArcConfidenceCommand, which flips
        /// the confidence flag shared by circle and arc display.
        /// </summary>
        private IMvxCommand _circleArcConfidenceSelectedCommand;

        public IMvxCommand CircleArcConfidenceSelectedCommand
        {
            get => _circleArcConfidenceSelectedCommand ?? (_circleArcConfidenceSelectedCommand = new MvxCommand(OnCircleArcConfidenceCommand));
        }

        /// <summary>
        /// Async command, so the dialog await and the navigation inside OnSetAppLocaleCommand
        /// complete within the command's task.
        /// </summary>
        private IMvxAsyncCommand<int> _setAppLocaleCommand;

        public IMvxAsyncCommand<int> SetAppLocaleCommand
        {
            get => _setAppLocaleCommand ?? (_setAppLocaleCommand = new MvxAsyncCommand<int>(OnSetAppLocaleCommand));
        }

        /// <summary>
        /// The order of this list defines the index-to-locale mapping that SetAppLocaleCommand and
        /// GetCurrentLocaleIndex rely on; it stays null until Initialize fills it.
        /// </summary>
        private List<AppLocale> Locales;

        private string _title;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Starts empty rather than null; BuildSettings treats a non-empty collection as already
        /// built, so this initial state is what allows the first build.
        /// </summary>
        private MvxObservableCollection<BaseSettingsItem> _settings = new MvxObservableCollection<BaseSettingsItem>();

        public MvxObservableCollection<BaseSettingsItem> Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        /// <summary>
        /// Raised only by OnThemeCommand, and only when the stored theme actually changes, carrying
        /// the new option value.
        /// </summary>
        public event EventHandler<int> ThemeChanged;

        /// <summary>
        /// Stores the messenger used for every change notification and the dialog service used only
        /// by the locale change; navigation goes to the base class.
        /// </summary>
        public AppDeviceSettingsViewModel(IMvxMessenger messengerService, IMvxNavigationService navigationService, IDialogService dialogService)
            : base(navigationService)
        {
            _messengerService = messengerService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Sets the title, fixes the locale order, then tries a first build, which BuildSettings
        /// may skip on Android.
        /// </summary>
        public override Task Initialize()
        {
            Title = Localisation.Display_Options_Title;

            // Default sits at index 0, so index 2 selects de and index 17 selects zh_rTW;
            // inserting an entry shifts every later index.
            Locales = new List<AppLocale>()
            {
                AppLocale.Default,
                AppLocale.en,
                AppLocale.de,
                AppLocale.es,
                AppLocale.fr,
                AppLocale.it,
                AppLocale.ja,
                AppLocale.ko,
                AppLocale.nl,
                AppLocale.pl,
                AppLocale.pt,
                AppLocale.ru,
                AppLocale.sv,
                AppLocale.zh,
                AppLocale.zh_rCN,
                AppLocale.zh_rHK,
                AppLocale.zh_rSG,
                AppLocale.zh_rTW
            }; 

            // On Android this call returns without building, because the view has not yet
            // appeared; ViewAppeared performs the build there.
            BuildSettings();

            return base.Initialize();
        }

        /// <summary>
        /// Runs each time the view appears, but after the first successful build BuildSettings
        /// returns at once, so rows are never regenerated here.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Second chance to build: this is the path that fills the list on Android, while on
            // other platforms Initialize has usually built it already.
            BuildSettings();
        }

        /// <summary>
        /// Builds the row list at most once. It requires an empty collection and, on Android, a
        /// view that has already appeared.
        /// </summary>
        private void BuildSettings()
        {
            // A non-empty list means rows already exist; rebuilding would replace them and the
            // strings frozen into them.
            if (Settings.Count() > 0)
                return;

            // Defers the Android build until ViewHasAppeared is true; every other platform may
            // build during Initialize.
            if (!ViewHasAppeared && DeviceInfo.Platform == DevicePlatform.Android)
                return;

            // Swaps the collection's contents in place, so bindings holding the same collection
            // instance see the new rows; the property change notification then covers bindings
            // that re-read Settings.
            Settings.ReplaceWith(GenerateSettings());
            RaisePropertyChanged(() => Settings);
        }

        /// <summary>
        /// Asks every existing row to refresh itself instead of regenerating rows, so row instances
        /// and their frozen strings stay as built.
        /// </summary>
        private void ReloadSettings()
        {
            foreach (var item in Settings)
            {
                item.ReloadData();
            }
        }

        /// <summary>
        /// Creates the full row list in display order; values that must stay current are passed as
        /// lambdas, while titles and some subtitles are captured as strings at this moment.
        /// </summary>
        private List<BaseSettingsItem> GenerateSettings()
        {
            //Localisation
            string toggleTipsTitle = Localisation.App_Device_Settings_Toggle_Tips_Title;
            string toggleTipsSubtitle = Localisation.App_Device_Settings_Toggle_Tips_Subtitle;

            string toggleTipRotateTitle = Localisation.App_Device_Settings_Toggle_Tip_Rotate_Title;

            string toggleTipSmallErrorTitle = Localisation.App_Device_Settings_Toggle_Tip_SmallError_Title;

            string toggleTipSquareUpTitle = Localisation.App_Device_Settings_Toggle_Tip_SquareUp_Title;

            string toggleTipSupportTitle = Localisation.App_Device_Settings_Toggle_Tip_Support_Title;

            string toggleTipIncreaseAccuracyTitle = Localisation.App_Device_Settings_Toggle_Tip_IncAccuracy_Title;

            string toggleTipVeryLargeErrorTitle = Localisation.App_Device_Settings_Toggle_Tip_VeryLargeError_Title;

            string toggleTipChangePathTypeTitle = Localisation.App_Device_Settings_Toggle_Tip_ChangePathType_Title;

            string toggleShowModulesTitle = Localisation.App_Device_Settings_Toggle_Show_Modules_Title;
            // Chosen once here from the current flag and passed as a plain string, so toggling the
            // switch later does not swap this subtitle text through anything shown in this class.
            string toggleShowModulesSubtitle = AppDeviceSettings.ShowModulesInMeasurements ?
                                                    Localisation.App_Device_Settings_Toggle_Show_Modules_Subtitle_On :
                                                    Localisation.App_Device_Settings_Toggle_Show_Modules_Subtitle_Off;

            string toggleWarningBannerTitle = Localisation.Tools_Title_ShowWarnings;
            // Same snapshot pattern: the on or off wording reflects ShowWarnings as it was when
            // the list was generated.
            string toggleWarningBannerSubtitle = MeasurementModeOptionSettings.ShowWarnings ?
                                                    Localisation.Tools_Subtitle_ShowWarnings :
                                                    Localisation.Tools_Subtitle_HideWarnings;

            // Three theme choices, each paired with an icon; this is the only option list here
            // that carries icons.
            var themeLabels = new List<(string, SettingsIcon)>()
            {
                (Localisation.Setting_Theme_Auto, SettingsIcon.ThemeOptionsDefault),
                (Localisation.Setting_Theme_Dark, SettingsIcon.ThemeOptionsDark),
                (Localisation.Setting_Theme_Light, SettingsIcon.ThemeOptionsLight),
            };

            // Four dimension label sizes, from extra small to large.
            var dimensionLabelSizes = new string[4] {
                Localisation.DimensionLabel_XSmall,
                Localisation.DimensionLabel_Small,
                Localisation.DimensionLabel_Medium,
                Localisation.DimensionLabel_Large
            };

            // Four circle display labels; OnCircleDisplayCommand stores whatever int the row sends
            // without checking it against this count.
            var circleDisplayLabels = new string[] {
                    Localisation.SettingsCRM_Radius,
                    Localisation.SettingsCRM_Diameter,
                    Localisation.SettingsCRM_Circumference,
                    Localisation.Units_Area
                };

            // Five arc display labels; the radius label appears here too and is reused from the
            // circle list.
            var arcDisplayLabels = new string[] {
                    Localisation.SettingsCRM_ArcLength,
                    Localisation.SettingsCRM_ArcAngle,
                    Localisation.MMO_ArcSegmentArea,
                    Localisation.MMO_ArcChordLength,
                    Localisation.SettingsCRM_Radius};

            // Starts with two separators and an options title. On platforms that show theme
            // selection, the theme title and picker are later inserted between those two
            // separators. Each tip row after the master switch gets ShowTips as a value read now
            // plus an enabled lambda that reads ShowTips at call time. The last rows of each group
            // use BottomFull, while earlier ones use BottomHalf or None.
            var settings = new List<BaseSettingsItem>()
            {
                new SettingsItemSeparator(),
                new SettingsItemSeparator(),
                new SettingsItemTitle(Localisation.Display_Options_Options_Title),
                new SettingsItemMultiOption(SettingsPosition.BottomHalf,
                                            Localisation.MMO_Dimension_Label_Size,
                                            Localisation.mmo_dimension_label_size,
                                            dimensionLabelSizes,
                                            () => MeasurementModeOptionSettings.MMO_Dimension_Label_Size,
                                            DimensionLabelSizeCommand),

                new SettingsItemSwitch(SettingsPosition.BottomHalf,
                                                     toggleShowModulesTitle,
                                                     toggleShowModulesSubtitle,
                                                     () => AppDeviceSettings.ShowModulesInMeasurements,
                                                     ToggleShowModulesCommand),

                new SettingsItemSwitch(SettingsPosition.BottomHalf,
                                                     toggleWarningBannerTitle,
                                                     toggleWarningBannerSubtitle,
                                                     () => MeasurementModeOptionSettings.ShowWarnings,
                                                     ToggleWarningBannerCommand),

                new SettingsItemSwitch(SettingsPosition.BottomHalf,
                                                     Localisation.MMO_SmoothTrace,
                                                     Localisation.mmo_help_smooth_trace_curve,
                                                     () => MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve,
                                                     TraceSmoothCurveSelectedCommand),

                new SettingsItemMultiOption(SettingsPosition.BottomHalf,
                                        Localisation.MMO_CircleDisplay,
                                        Localisation.mmo_help_circle,
                                        circleDisplayLabels,
                                        () => MeasurementModeOptionSettings.MMO_Circle_Display,
                                        CircleDisplayCommand),

                new SettingsItemMultiOption(SettingsPosition.BottomHalf,
                                        Localisation.MMO_ArcDisplay,
                                        Localisation.mmo_help_arc,
                                        arcDisplayLabels,
                                        () => MeasurementModeOptionSettings.MMO_Arc_Display,
                                        ArcDisplayCommand),

                 new SettingsItemSwitch(SettingsPosition.BottomFull,
                                                     Localisation.MMO_ShowConfidence,
                                                     Localisation.mmo_help_showconf,
                                                     () => MeasurementModeOptionSettings.MMO_CircleArc_Show_Confidence,
                                                     CircleArcConfidenceSelectedCommand),

                new SettingsItemSeparator(),

                new SettingsItemTitle(Localisation.Display_Options_Tips_Title),

                new SettingsItemSwitch(SettingsPosition.None,
                                                     toggleTipsTitle,
                                                     toggleTipsSubtitle,
                                                     () => CoachSettings.ShowTips,
                                                     ToggleAllTipsCommand),

                new SettingsItemSwitch(SettingsPosition.None,
                                                     toggleTipSupportTitle,
                                                     string.Empty,
                                                     () => CoachSettings.ShowTipSupport,
                                                     ToggleTipSupportCommand,
                                                     CoachSettings.ShowTips,
                                                     2)
                    .WithEnabledFunction(() => CoachSettings.ShowTips),

                new SettingsItemSwitch(SettingsPosition.None,
                                                     toggleTipSquareUpTitle,
                                                     string.Empty,
                                                     () => CoachSettings.ShowTipSquareUp,
                                                     ToggleTipSquareUpCommand,
                                                     CoachSettings.ShowTips,
                                                     2)
                    .WithEnabledFunction(() => CoachSettings.ShowTips),

                new SettingsItemSwitch(SettingsPosition.None,
                                                     toggleTipSmallErrorTitle,
                                                     string.Empty,
                                                     () => CoachSettings.ShowTipSmallError,
                                                     ToggleTipSmallErrorCommand,
                                                     CoachSettings.ShowTips,
                                                     2).WithEnabledFunction(() => CoachSettings.ShowTips),

                new SettingsItemSwitch(SettingsPosition.None,
                                                     toggleTipRotateTitle,
                                                     string.Empty,
                                                     () => CoachSettings.ShowTipRotate,
                                                     ToggleTipRotateCommand,
                                                     CoachSettings.ShowTips,
                                                     2).WithEnabledFunction(() => CoachSettings.ShowTips),

                new SettingsItemSwitch(SettingsPosition.None,
                                                     toggleTipVeryLargeErrorTitle,
                                                     string.Empty,
                                                     () => CoachSettings.ShowTipVeryLargeError,
                                                     ToggleTipVeryLargeErrorCommand,
                                                     CoachSettings.ShowTips,
                                                     2).WithEnabledFunction(() => CoachSettings.ShowTips),

                new SettingsItemSwitch(SettingsPosition.None,
                                                     toggleTipIncreaseAccuracyTitle,
                                                     string.Empty,
                                                     () => CoachSettings.ShowTipIncAccuracy,
                                                     ToggleTipIncreaseAccuracyCommand,
                                                     CoachSettings.ShowTips,
                                                     2).WithEnabledFunction(() => CoachSettings.ShowTips),

                new SettingsItemSwitch(SettingsPosition.BottomFull,
                                                     toggleTipChangePathTypeTitle,
                                                     string.Empty,
                                                     () => CoachSettings.ShowTipChangePathType,
                                                     ToggleTipChangePathTypeCommand,
                                                     CoachSettings.ShowTips,
                                                     2).WithEnabledFunction(() => CoachSettings.ShowTips),

                new SettingsItemSeparator(),
            };

            // Adds theme selection everywhere except iOS below 13. For example, an iOS device
            // reporting "12.4" gives major version 12 and gets no theme rows. GetIosMajorVersion
            // runs only on iOS, because the first test short-circuits on other platforms.
            if (Xamarin.Essentials.DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.iOS || GetIosMajorVersion() >= 13)
            {
                // Index 1 puts the theme title just after the first separator, pushing the second
                // separator to index 3 and then to index 4 after the next insert.
                settings.Insert(1, new SettingsItemTitle(Localisation.Theme_Selection_Title));
                // Inserted at 2, directly after its title; the option is read back through
                // AppDeviceSettings.Theme and changed through ThemeCommand.
                settings.Insert(2, new SettingsItemMultiOption(SettingsPosition.BottomFull,
                            Localisation.Setting_Theme_Subtitle,
                            Localisation.Setting_Theme_Description,
                            themeLabels,
                            () => AppDeviceSettings.Theme,
                            ThemeCommand));

                // Extra trailing separator added only when the theme rows are present.
                settings.Add(new SettingsItemSeparator());
            }

            return settings;
        }

        /// <summary>
        /// Maps each locale in the list to its display name; any value not listed falls to the
        /// unknown label rather than throwing.
        /// </summary>
        string GetLocaleDisplayString(AppLocale locale)
        {
            switch (locale)
            {
                case AppLocale.Default: return Localisation.Setting_Locale_Default;
                case AppLocale.en: return Localisation.Setting_Locale_English;
                case AppLocale.de: return Localisation.Setting_Locale_German;
                case AppLocale.es: return Localisation.Setting_Locale_Spanish;
                case AppLocale.fr: return Localisation.Setting_Locale_French;
                case AppLocale.it: return Localisation.Setting_Locale_Italian;
                case AppLocale.ja: return Localisation.Setting_Locale_Japanese;
                case AppLocale.ko: return Localisation.Setting_Locale_SouthKorean;
                case AppLocale.nl: return Localisation.Setting_Locale_Dutch;
                case AppLocale.pl: return Localisation.Setting_Locale_Polish;
                case AppLocale.pt: return Localisation.Setting_Locale_Portuguese;
                case AppLocale.ru: return Localisation.Setting_Locale_Russian;
                case AppLocale.sv: return Localisation.Setting_Locale_Swedish;
                case AppLocale.zh: return Localisation.Setting_Locale_Chinese_ZH;
                case AppLocale.zh_rCN: return Localisation.Setting_Locale_Chinese_rCN;
                case AppLocale.zh_rHK: return Localisation.Setting_Locale_Chinese_rHK;
                case AppLocale.zh_rSG: return Localisation.Setting_Locale_Chinese_rSG;
                case AppLocale.zh_rTW: return Localisation.Setting_Locale_Chinese_rTW;
                default: return Localisation.Setting_Locale_Unknown;
            }
        }

        /// <summary>
        /// Linear search for the stored locale in Locales. It returns its position, such as 0 for
        /// Default or 4 for fr, or -1 when the stored value is not in the list.
        /// </summary>
        int GetCurrentLocaleIndex()
        {
            for (int i = 0; i < Locales.Count; i++)
            {
                AppLocale loc = Locales[i];

                if (loc == AppDeviceSettings.CurrentLocale)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Applies a new app language. It checks the index, skips a no-op, asks for restart
        /// consent, then stores the locale and sends the user to the measurement screen.
        /// </summary>
        async Task OnSetAppLocaleCommand(int index)
        {
            //ignore invalid events
            if (index < 0 || index >= Locales.Count)
            {
                return;
            }

            // For example, index 5 selects AppLocale.it; if it is already current, the method
            // returns before any dialog is shown.
            AppLocale locale = Locales[index];

            //ignore invalid events that happen after app restart when UI picker is setting the state
            if (AppDeviceSettings.CurrentLocale == locale)
            {
                return;
            }

            // Only the confirm callback sets this, and the cancel action is null, so declining or
            // dismissing leaves it false and stops the change.
            bool shouldContinue = false;

            // The callback only records consent; all state changes happen after the await, so
            // nothing is stored while the dialog is open.
            await _dialogService.ShowConfirmationCancelAsync(Localisation.Common_Restart_App,
                Localisation.Setting_Locale_Dialog_Message,
                Localisation.Common_Yes, Localisation.No_key, DialogIcon.None,
                () =>
                {
                    shouldContinue = true;
                    return Task.CompletedTask;
                }, null);

            if (!shouldContinue)
            {
                return;
            }

            // Stored first so that the row refresh and the message listeners that follow observe
            // the new locale.
            AppDeviceSettings.CurrentLocale = locale;

            ReloadSettings();
            // Reuses the units-changed message to tell listeners about the language change; no
            // locale-specific message is published here.
            _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
            // Leaves this screen for the measurement screen in MultiPath mode; the task completes
            // only when that navigation completes.
            await NavigationService.Navigate<MeasurementModeViewModel, BaseSkiaViewModelParameter>(BaseSkiaViewModelParameter.FromMode(MeasurementMode.MultiPath));
        }

        /// <summary>
        /// Acts only when the option differs from the stored theme, so a re-selection neither
        /// refreshes rows nor raises ThemeChanged.
        /// </summary>
        private void OnThemeCommand(int option)
        {
            if (AppDeviceSettings.Theme != option)
            {
                AppDeviceSettings.Theme = option;
                ReloadSettings();
                // Raised after the store and the row refresh, so handlers reading
                // AppDeviceSettings.Theme already see the new value.
                ThemeChanged?.Invoke(this, option);
            }
        }

        /// <summary>
        /// Same change-only guard; on a change it stores the size, refreshes rows and publishes the
        /// dedicated label-size message rather than the units message.
        /// </summary>
        private void OnDimensionLabelSizeCommand(int option)
        {
            if (MeasurementModeOptionSettings.MMO_Dimension_Label_Size != option)
            {
                MeasurementModeOptionSettings.MMO_Dimension_Label_Size = option;
                ReloadSettings();
                _messengerService.Publish(new DimensionLabelSizeChangedMessage(this));
            }
        }

        /// <summary>
        /// A toggle always changes the value, so there is no equality guard. The flag is inverted,
        /// rows refresh, then the units-changed message goes out.
        /// </summary>
        private void OnToggleShowModulesCommand()
        {
            AppDeviceSettings.ShowModulesInMeasurements = !AppDeviceSettings.ShowModulesInMeasurements;
            ReloadSettings();
            _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
        }

        /// <summary>
        /// Flips the warning banner setting; the row subtitle keeps the wording chosen when the
        /// list was generated.
        /// </summary>
        private void OnToggleWarningBannerCommand()
        {
            MeasurementModeOptionSettings.ShowWarnings = !MeasurementModeOptionSettings.ShowWarnings;
            ReloadSettings();
            _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
        }

        /// <summary>
        /// Flips smooth tracing for trace measurements and signals it with the units-changed
        /// message.
        /// </summary>
        private void OnTraceSmoothCurveSelectedCommand()
        {
            MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve= !MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve;
            ReloadSettings();
            _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
        }

        /// <summary>
        /// Master tip switch. Beyond the usual refresh and tip message, it also raises a change
        /// notification on Settings, which the individual tip toggles do not do.
        /// </summary>
        private void OnToggleAllTipsCommand()
        {
            CoachSettings.ShowTips = !CoachSettings.ShowTips;
            ReloadSettings();
            // Follows ReloadSettings so that, when bindings re-read Settings, they see rows
            // already refreshed against the new ShowTips value.
            RaisePropertyChanged(() => Settings);
            _messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
        }

        /// <summary>
        /// Each single-tip toggle inverts one CoachSettings flag, refreshes rows and publishes
        /// MeasurementTipSettingsChangedMessage; none of them checks ShowTips first.
        /// </summary>
        private void OnToggleTipRotateCommand()
        {
            CoachSettings.ShowTipRotate = !CoachSettings.ShowTipRotate;
            ReloadSettings();
            _messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
        }

        private void OnToggleTipSmallErrorCommand()
        {
            CoachSettings.ShowTipSmallError = !CoachSettings.ShowTipSmallError;
            ReloadSettings();
            _messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
        }

        private void OnToggleTipSquareUpCommand()
        {
            CoachSettings.ShowTipSquareUp = !CoachSettings.ShowTipSquareUp;
            ReloadSettings();
            _messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
        }

        private void OnToggleTipSupportCommand()
        {
            CoachSettings.ShowTipSupport = !CoachSettings.ShowTipSupport;
            ReloadSettings();
            _messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
        }

        private void OnToggleTipIncAccuracyCommand()
        {
            CoachSettings.ShowTipIncAccuracy = !CoachSettings.ShowTipIncAccuracy;
            ReloadSettings();
            _messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
        }

        private void OnToggleTipChangePathTypeCommand()
        {
            CoachSettings.ShowTipChangePathType = !CoachSettings.ShowTipChangePathType;
            ReloadSettings();
            _messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
        }

        private void OnToggleTipVeryLargeErrorCommand()
        {
            CoachSettings.ShowTipVeryLargeError = !CoachSettings.ShowTipVeryLargeError;
            ReloadSettings();
            _messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
        }

        /// <summary>
        /// Inverts the confidence flag shared by circle and arc display, then refreshes and
        /// publishes the units-changed message.
        /// </summary>
        private void OnCircleArcConfidenceCommand()
        {
            MeasurementModeOptionSettings.MMO_CircleArc_Show_Confidence = !MeasurementModeOptionSettings.MMO_CircleArc_Show_Confidence;
            ReloadSettings();
            _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
        }

        /// <summary>
        /// Change-only guard as with theme and label size; the int is stored as given, without
        /// range checks against the four circle labels.
        /// </summary>
        private void OnCircleDisplayCommand(int option)
        {
            if (MeasurementModeOptionSettings.MMO_Circle_Display != option)
            {
                MeasurementModeOptionSettings.MMO_Circle_Display = option;
                ReloadSettings();
                _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
            }
        }

        /// <summary>
        /// Mirrors the circle handler for arc display; five labels exist, but the stored int is not
        /// checked against that count.
        /// </summary>
        private void OnArcDisplayCommand(int option)
        {
            if (MeasurementModeOptionSettings.MMO_Arc_Display != option)
            {
                MeasurementModeOptionSettings.MMO_Arc_Display = option;
                ReloadSettings();
                _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
            }
        }

        /// <summary>
        /// Returns the leading number of the OS version string. For example, "16.4.1" splits to
        /// "16" and returns 16. A string with no parsable leading part, such as an empty one,
        /// returns 0, which fails the 13 test and hides theme selection.
        /// </summary>
        int GetIosMajorVersion()
        {
            string versionStr = Xamarin.Essentials.DeviceInfo.VersionString.Split('.')[0];

            if (int.TryParse(versionStr, out int v))
            {
                return v;
            }
            else
            {
                //unsupported version, e.g. empty
                return 0;
            }
        }
    }
}
