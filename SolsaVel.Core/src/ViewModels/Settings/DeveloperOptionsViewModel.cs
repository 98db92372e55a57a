using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Core.ViewModels.Settings
{
    /// <summary>
    /// Developer menu: opens the debug screens and switches the stored DeveloperSettings flags.
    /// </summary>
    public class DeveloperOptionsViewModel : BaseSettingsViewModel
    {
        public DeveloperOptionsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public override Task Initialize()
        {
            Title = Localisation.Settings_Title_Developer_Options;
            return base.Initialize();
        }

        protected override List<BaseSettingsItem> GenerateSettings() => new()
        {
            Screen("Target Mode", () => NavigationService.Navigate<TargetModeSettingsViewModel>()),
            Screen("LDM Debug", () => NavigationService.Navigate<LDMDebugViewModel>()),
            Screen("View Log", () => NavigationService.Navigate<ViewLogViewModel>()),
            Screen("View Auth Token", () => NavigationService.Navigate<ViewAuthTokenViewModel>()),
            new SettingsItemSeparator(),
            Switch("Pretend Pro module selected", () => DeveloperSettings.PretendM2ProSelected, v => DeveloperSettings.PretendM2ProSelected = v),
            Switch("Floor plan option", () => DeveloperSettings.FloorplanOptionEnabled, v => DeveloperSettings.FloorplanOptionEnabled = v),
            Switch("GPS capture", () => DeveloperSettings.GpsCapture, v => DeveloperSettings.GpsCapture = v),
            Switch("Show clip region", () => DeveloperSettings.ShowClipRegion, v => DeveloperSettings.ShowClipRegion = v),
            Switch("Simulate compass disabled", () => DeveloperSettings.SimulateDeviceCompassDisabled, v => DeveloperSettings.SimulateDeviceCompassDisabled = v),
            Switch("Simulate corrupt firmware", () => DeveloperSettings.SimulateCorruptFirmware, v => DeveloperSettings.SimulateCorruptFirmware = v),
            Switch("Repeat firmware updates", () => DeveloperSettings.RepeatFirmwareUpdates, v => DeveloperSettings.RepeatFirmwareUpdates = v),
            Switch("Always show firmware update dialog", () => DeveloperSettings.AlwaysShowFirmwareUpdateDialog, v => DeveloperSettings.AlwaysShowFirmwareUpdateDialog = v),
            Switch("Quick rotate prompt timeout", () => DeveloperSettings.RotateDialogPromptQuickTimeout, v => DeveloperSettings.RotateDialogPromptQuickTimeout = v),
            Switch("Disconnect immediately", () => DeveloperSettings.DisconnectImmediately, v => DeveloperSettings.DisconnectImmediately = v),
            Switch("Verbose BLE logging", () => DeveloperSettings.EnableFullVerboseBLELogging, v => DeveloperSettings.EnableFullVerboseBLELogging = v),
        };

        private static SettingsItemCommand Screen(string title, Func<Task> open) => new(title, null, new MvxAsyncCommand(open));

        private SettingsItemSwitch Switch(string title, Func<bool> isOn, Action<bool> set)
            => new(title, null, isOn, new MvxCommand(() => { set(!isOn()); ReloadSettings(); }));
    }
}
