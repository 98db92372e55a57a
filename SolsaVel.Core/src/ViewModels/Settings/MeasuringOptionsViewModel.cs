/*
 * Builds and backs the measuring options settings screen, where each row reads its current value
 * from MeasurementModeOptionSettings through a getter delegate and writes changes back through a
 * command. GenerateSettings assembles titles, separators, switches, value rows and submenus whose
 * option lists are indexed to match the stored values. Each command handler updates the stored
 * setting and then calls ReloadSettings(true), the same refresh ViewAppearing runs, so rows show
 * the new value. Flight point resolution and smooth curve changes also publish a
 * MeasuringUnitsChangedMessage. The timer bar row either opens its screen or, without a pro
 * module, shows an upsell dialog, tracks the choice and may open a web page.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class MeasuringOptionsViewModel : BaseSettingsViewModel
    {
        /// <summary>
        /// Used only to publish MeasuringUnitsChangedMessage after trace settings change.
        /// </summary>
        private readonly IMvxMessenger _messengerService;
        /// <summary>
        /// Used to find out whether a pro module is present, both for the timer bar check and for
        /// analytics.
        /// </summary>
        private readonly ICalnoFen _deviceController;
        private readonly IBrowserService _browserService;
        private readonly IAnalyticsService _analyticsService;

        private IMvxCommand _autoAutoIgnoreCommand;
        private IMvxCommand<int> _traceFlightPointResolutionSelectedCommand;
        private IMvxCommand<int> _traceSmoothCurveSelectedCommand;
        private IMvxCommand _muteAudioCommand;
        private IMvxCommand<int> _useBravodexStickCommand;
        private IMvxCommand<int> _deviceSleepTimerCommand;
        private IMvxCommand<int> _defaultPathTypeCommand;
        private IMvxCommand _timerBarCommand;
        private IMvxCommand _tracePathElevationCommand;

        /// <summary>
        /// Each command is created on first access with ??= and cached, so bindings always get the
        /// same instance. The int commands receive the index of the chosen entry in their submenu's
        /// option list.
        /// </summary>
        public IMvxCommand AutoAutoIgnoreCommand => _autoAutoIgnoreCommand ??= new MvxCommand(OnAutoAutoIgnore);
        public IMvxCommand<int> TraceFlightPointResolutionSelectedCommand => _traceFlightPointResolutionSelectedCommand ??= new MvxCommand<int>(OnTraceFlightResolutionPointSelected);
        public IMvxCommand<int> TraceSmoothCurveSelectedCommand => _traceSmoothCurveSelectedCommand ??= new MvxCommand<int>(OnTraceSmoothCurveSelectedCommand);
        public IMvxCommand MuteAudioCommand => _muteAudioCommand ??= new MvxCommand(OnMuteAudioToggled);
        public IMvxCommand<int> UseBravodexStickCommand => _useBravodexStickCommand ??= new MvxCommand<int>(OnUseBravodexStickCommand);
        public IMvxCommand<int> DeviceSleepTimerCommand => _deviceSleepTimerCommand ??= new MvxCommand<int>(OnDeviceSleepTimerCommand);
        public IMvxCommand<int> DefaultPathTypeCommand => _defaultPathTypeCommand ??= new MvxCommand<int>(OnDefaultPathTypeCommand);
        public IMvxCommand TimerBarCommand => _timerBarCommand ??= new MvxAsyncCommand(OnTimerBarCommand);
        public IMvxCommand TracePathElevationCommand => _tracePathElevationCommand ??= new MvxAsyncCommand(OnTracePathElevationCommand);

        /// <summary>
        /// True if the developer override is set or the current module reports IsProModule. A null
        /// current module gives false, so with no device connected the timer bar takes the dialog
        /// path.
        /// </summary>
        private bool HasProModuleSelected => DeveloperSettings.PretendM2ProSelected || _deviceController.CurrentModule()?.IsProModule == true;

        public MeasuringOptionsViewModel(
            IMvxMessenger messengerService,
            ICalnoFen deviceController,
            IBrowserService browserService,
            IAnalyticsService analyticsService,
            IMvxNavigationService navigationService) : base(navigationService)
        {
            _deviceController = deviceController;
            _messengerService = messengerService;
            _browserService = browserService;
            _analyticsService = analyticsService;
        }

        public override Task Initialize()
        {
            Title = Localisation.Settings_Title_Measuring_Options;
            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedMeasuringOptionsMenuEvent);
            base.ViewAppeared();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Refreshes the rows each time the screen is about to appear, so values changed on
            // other screens, such as trace path elevation, are shown.
            ReloadSettings(true);
        }

        /// <summary>
        /// The order of this array defines the index mapping for the start path submenu: the list
        /// index passed to DefaultPathTypeCommand selects the entry at that position. Reordering or
        /// inserting entries changes which option each index stores. LastUsed at index 0 also
        /// serves as the fallback selection.
        /// </summary>
        readonly PathTypeOption[] _defaultPathTypeOptions =
        [
            PathTypeOption.LastUsed,
            PathTypeOption.Dot2Dot,
            PathTypeOption.Trace,
            PathTypeOption.Wall,
            PathTypeOption.Points,
            PathTypeOption.Null,
            PathTypeOption.Arc,
            PathTypeOption.Circle,
        ];

        protected override List<BaseSettingsItem> GenerateSettings()
        {
            var keepAliveOptions = new string[]
            {
                Localisation.App_Device_Settings_Keep_Alive_Option_Thirty_Seconds,
                Localisation.App_Device_Settings_Keep_Alive_Option_One_Minute,
                Localisation.App_Device_Settings_Keep_Alive_Option_Two_Minutes,
                Localisation.App_Device_Settings_Keep_Alive_Option_Five_Minutes
            };

            // Four entries, whose positions 0 to 3 match the stored
            // MMO_Trace_Flight_Point_Resolution value. The stored value is used directly as the
            // selected index, and its label comes from the same helper.
            var traceFlightResolutionOptions = new string[4];
            for (var i = 0; i < traceFlightResolutionOptions.Length; i++)
            {
                traceFlightResolutionOptions[i] = MeasurementModeOptionSettings.GetFlightPointResolutionOptionAsString(i);
            }

            var pathTypeNameConverter = new PathTypeOptionToTextConverter();
            // Labels are converted in array order, so label i describes
            // _defaultPathTypeOptions[i].
            var defaultOptionsToString = _defaultPathTypeOptions.Select(x => pathTypeNameConverter.Convert(x)).ToArray();

            // HasProModuleSelected is read once while the list is built, not each time the row is
            // shown.
            var items = new List<BaseSettingsItem>()
            {
                new SettingsItemTitle(Localisation.App_Device_Settings_Bravodex_2_PRO),
                new SettingsItemValueCommand(Localisation.Bravodex_Device_Details_Timer_Bar_Title, GetTimerString, TimerBarCommand, HasProModuleSelected),
                new SettingsItemSeparator(),
                new SettingsItemTitle(Localisation.App_Device_Settings_Measuring_Path_Title),

                new SettingsItemSubmenu(
                    Localisation.App_Device_Settings_Start_Path_Title,
                    GetStartPathString,
                    OpenSubmenuFunction,
                    true,
                    [
                        new SettingsItemMultiOption(
                            defaultOptionsToString,
                            GetSelectedPathTypeIndex,
                            DefaultPathTypeCommand),
                        new SettingsItemSubtitle(Localisation.App_Device_Settings_Start_Path_Subtitle)
                    ]),

                new SettingsItemSeparator(),
                new SettingsItemTitle(Localisation.App_Device_Settings_Trace_Path_Title),
                
                new SettingsItemSubmenu(
                    Localisation.MMO_Flight_Points_Resolution,
                    GetFlightPointsResolutionString,
                    OpenSubmenuFunction,
                    true,
                    [
                        new SettingsItemMultiOption(
                            traceFlightResolutionOptions,
                            () => MeasurementModeOptionSettings.MMO_Trace_Flight_Point_Resolution,
                            TraceFlightPointResolutionSelectedCommand),
                        new SettingsItemSubtitle(Localisation.mmo_help_flightpoints_resolution)
                    ]),

                new SettingsItemSubmenu(
                    Localisation.MMO_SmoothTrace,
                    () => GetYesNoString(MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve),
                    OpenSubmenuFunction,
                    true,
                    [
                        new SettingsItemMultiOption(
                            _yesNoOptions,
                            () => GetYesNoIndex(MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve),
                            TraceSmoothCurveSelectedCommand),
                        new SettingsItemSubtitle(Localisation.mmo_help_smooth_trace_curve)
                    ]),
                new SettingsItemValueCommand(
                    Localisation.Trace_Path_Elevation_Title,
                    GetTracePathElevationString,
                    TracePathElevationCommand,
                    true),
                new SettingsItemSeparator(),
                new SettingsItemTitle(Localisation.App_Device_Settings_Auto_Title),
                
                new SettingsItemSwitch(
                    Localisation.App_Device_Settings_Auto_Ignore_Title,
                    Localisation.App_Device_Settings_Auto_Ignore_Subtitle,
                    () => MeasurementModeOptionSettings.MMO_Auto_Ignore_Enabled,
                    AutoAutoIgnoreCommand),
                
                new SettingsItemSeparator(),
                new SettingsItemTitle(Localisation.App_Device_Settings_Other_Title),
                
                new SettingsItemSubmenu(
                    Localisation.App_Device_Settings_BravodexStick_Title,
                    () => GetYesNoString(MeasurementModeOptionSettings.UseBravodexStick),
                    OpenSubmenuFunction,
                    true,
                    [
                        new SettingsItemMultiOption(
                            _yesNoOptions,
                            () => GetYesNoIndex(MeasurementModeOptionSettings.UseBravodexStick),
                            UseBravodexStickCommand),
                        new SettingsItemSubtitle(Localisation.App_Device_Settings_BravodexStick_Subtitle)
                    ]),
                    
                new SettingsItemSwitch(
                    Localisation.App_Device_Settings_Mute_Title,
                    Localisation.App_Device_Settings_Mute_Subtitle_Off,
                    () => MeasurementModeOptionSettings.MuteAudioEnabled,
                    MuteAudioCommand)
                    .WithSubtitleFunction(() => MeasurementModeOptionSettings.MuteAudioEnabled 
                        ? Localisation.App_Device_Settings_Mute_Subtitle_On 
                        : Localisation.App_Device_Settings_Mute_Subtitle_Off),
                
                new SettingsItemSubmenu(
                    Localisation.App_Device_Settings_Keep_Alive_Title,
                    GetKeepAliveString,
                    OpenSubmenuFunction,
                    true,
                    [
                        new SettingsItemMultiOption(
                            keepAliveOptions,
                            () => MeasurementModeOptionSettings.DeviceSleepTimer,
                            DeviceSleepTimerCommand),
                        new SettingsItemSubtitle(Localisation.App_Device_Settings_Keep_Alive_Subtitle)
                    ]),
            };

            return items;
        }

        /// <summary>
        /// Maps the stored default option back to its position in _defaultPathTypeOptions for the
        /// multi-option row. For example, a stored Arc gives 6. A value not in the array gives -1
        /// from IndexOf, which is clamped to 0 so LastUsed appears selected.
        /// </summary>
        private int GetSelectedPathTypeIndex()
        {
            var index = _defaultPathTypeOptions.IndexOf(x => x == MeasurementModeOptionSettings.DefaultPathTypeOption);
            return index >= 0 ? index : 0;
        }

        /// <summary>
        /// Created once and reused each time the timer row's value string is computed.
        /// </summary>
        readonly TimerBarDurationToStringConverter? _timerBarConverter = new TimerBarDurationToStringConverter();

        private string GetTimerString()
        {
            // Shows the timer bar duration stored for MeasurementMode.MultiPath only.
            return _timerBarConverter.Convert(MeasurementModeOptionSettings.GetTimerBarDuration(MeasurementMode.MultiPath));
        }

        private string GetStartPathString()
        {
            return new PathTypeOptionToTextConverter().Convert(MeasurementModeOptionSettings.DefaultPathTypeOption);
        }

        /// <summary>
        /// With a pro module, or the developer override, this goes straight to the timer bar
        /// onboarding screen and returns. Otherwise it shows the pro required dialog. The dialog's
        /// second action only sets a flag, so tracking and any browser launch happen after the
        /// dialog's await completes.
        /// </summary>
        private async Task OnTimerBarCommand()
        {
            if (HasProModuleSelected)
            {
                await NavigationService.Navigate<OnBoarding.OnBoardingTimerBarViewModel>();
                return;
            }

            var showLearnMore = false;
            await DialogService.ShowOptionsAsync(
                Localisation.Bravodex_Pro_Required_Layout_Dialog_Title,
                string.Format(Localisation.Bravodex_Pro_Required_Options_Dialog_Body, Localisation.Account_And_Device_Management_Title),
                (Localisation.Bravodex_Pro_Required_Layout_Dialog_Confirmation, () => Task.CompletedTask),
                actionTwo: (Localisation.Bravodex_Pro_Required_Layout_Dialog_Learn_More, () =>
                {
                    showLearnMore = true;
                    return Task.CompletedTask;
                }));

            // The HasM2PRO property checks whether any of the connected modules is pro, which can
            // differ from HasProModuleSelected: that one looks only at the current module and the
            // developer override.
            _analyticsService.Track(AnalyticsConstants.UserEvents.M2PRORequiredDialogShown,
                (AnalyticsConstants.Properties.ContextProperty, "Setting"),
                (AnalyticsConstants.Properties.Action, showLearnMore ? "Learn More" : "Closed"),
                (AnalyticsConstants.Properties.HasM2PRO, _deviceController.CurrentModules?.Any(x => x.IsProModule) == true));

            if (showLearnMore)
            {
                // Reached only when the learn more action ran during the dialog.
                await _browserService.OpenBrowser(BrowserService.LayoutModeDisabledDialogUrl);
            }
        }

        private async Task OnTracePathElevationCommand()
        {
            await NavigationService.Navigate<TracePathElevationViewModel>();
        }

        /// <summary>
        /// Indexes outside the array are ignored, and selecting the already stored option does
        /// nothing, so no reload happens.
        /// </summary>
        private void OnDefaultPathTypeCommand(int option)
        {
            if (option < 0 || option >= _defaultPathTypeOptions.Length)
                return;

            var pathType = _defaultPathTypeOptions[option];

            if (MeasurementModeOptionSettings.DefaultPathTypeOption != pathType)
            {
                // LastUsed has no concrete path type, so DefaultPathType keeps its previous value.
                // Any other option is cast numerically to the device path type, which relies on
                // the two enums sharing underlying values.
                if (pathType != PathTypeOption.LastUsed)
                {
                    MeasurementModeOptionSettings.DefaultPathType = (BravaFen.BravodexPath.BravodexPathType)pathType;
                }
                MeasurementModeOptionSettings.DefaultPathTypeOption = pathType;
                ReloadSettings(true);
            }
        }

        private void OnTraceFlightResolutionPointSelected(int option)
        {
            // The write, reload and message happen only when the index actually changes.
            if (MeasurementModeOptionSettings.MMO_Trace_Flight_Point_Resolution != option)
            {
                MeasurementModeOptionSettings.MMO_Trace_Flight_Point_Resolution = option;
                ReloadSettings(true);
                // Lets other listeners update after the trace resolution change.
                _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
            }
        }
        
        private string GetFlightPointsResolutionString()
        {
            return MeasurementModeOptionSettings.GetFlightPointResolutionOptionAsString(MeasurementModeOptionSettings.MMO_Trace_Flight_Point_Resolution);
        }

        private void OnTraceSmoothCurveSelectedCommand(int option)
        {
            // Index 0 stores true and any other index stores false. The matching getter,
            // GetYesNoIndex, must use the same order, or the highlighted entry will be the wrong
            // one.
            MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve = !Convert.ToBoolean(option);
            ReloadSettings(true);
            // Unlike the resolution handler, this writes and publishes even when the value is
            // unchanged.
            _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
        }

        /// <summary>
        /// Flips the stored flag rather than taking a value, so each tap inverts the current state.
        /// </summary>
        private void OnAutoAutoIgnore()
        {
            MeasurementModeOptionSettings.MMO_Auto_Ignore_Enabled = !MeasurementModeOptionSettings.MMO_Auto_Ignore_Enabled;
            ReloadSettings(true);
        }

        private string GetTracePathElevationString()
        {
            // Only LinearHeight shows the linear label; every other value, including any added
            // later, shows the true height label.
            return MeasurementModeOptionSettings.TracePathElevation switch
            {
                MeasurementModeOptionSettings.TracePathElevationEnum.LinearHeight => Localisation.Trace_Path_Elevation_Linear_Height_Title,
                _ => Localisation.Trace_Path_Elevation_True_Height_Title
            };
        }

        /// <summary>
        /// A toggle like auto ignore. The reload also refreshes the switch subtitle, which is
        /// chosen by the subtitle function from the new state.
        /// </summary>
        private void OnMuteAudioToggled()
        {
            MeasurementModeOptionSettings.MuteAudioEnabled = !MeasurementModeOptionSettings.MuteAudioEnabled;
            ReloadSettings(true);
        }

        private void OnUseBravodexStickCommand(int option)
        {
            // Uses the same index convention as smooth curve: index 0 stores true, any other index
            // stores false.
            MeasurementModeOptionSettings.UseBravodexStick = !Convert.ToBoolean(option);
            ReloadSettings(true);
        }

        private void OnDeviceSleepTimerCommand(int option)
        {
            // The chosen index is stored as is, with no range check, and the same number is later
            // used as the selected index and read by GetKeepAliveString.
            MeasurementModeOptionSettings.DeviceSleepTimer = option;
            ReloadSettings(true);
        }

        private string GetKeepAliveString()
        {
            // Indexes 0, 1 and 2 map to thirty seconds, one minute and two minutes. Any other
            // value, including 3, out of range numbers and negatives, shows the five minute label.
            switch (MeasurementModeOptionSettings.DeviceSleepTimer)
            {
                case 0:
                    return Localisation.App_Device_Settings_Keep_Alive_Option_Thirty_Seconds;
                case 1:
                    return Localisation.App_Device_Settings_Keep_Alive_Option_One_Minute;
                case 2:
                    return Localisation.App_Device_Settings_Keep_Alive_Option_Two_Minutes;
                default:
                    return Localisation.App_Device_Settings_Keep_Alive_Option_Five_Minutes;
            }
        }
    }
}
