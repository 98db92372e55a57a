/*
 * Decides whether to show a firmware dialog for a Bluetooth module and records the user's answer
 * in preferences. ShowUpdateDialog sends a module status to either a repair dialog or an update
 * dialog. Other statuses show nothing. The update dialog is held back by two per-module preference
 * entries, a skipped version and a remind-me date. Its buttons write those entries, and
 * ResetSavedSettings removes them for every current module. Both dialogs can share desktop update
 * instructions through the share service.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Services;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross;

namespace SolsaVel.Core.Bluetooth.Services
{
    public class BluetoothFirmwareDialogService : IBluetoothFirmwareDialogService
    {
        private readonly IDialogService _dialogService;
        private readonly IShareService _shareService;
        private readonly IPreferencesService _preferencesService;
        private readonly IBluetoothFirmwareStatusService _firmwareStatusService;

        public BluetoothFirmwareDialogService(
            IDialogService dialogService,
            IShareService shareService,
            IPreferencesService preferencesService,
            IBluetoothFirmwareStatusService firmwareStatusService)
        {
            _dialogService = dialogService;
            _shareService = shareService;
            _preferencesService = preferencesService;
            _firmwareStatusService = firmwareStatusService;
        }
        
        /// <summary>
        /// Returns true when a dialog was shown, not what the user chose. Returns false for
        /// statuses other than NeedsRepair and UpdateAvailable, or when the update dialog is held
        /// back.
        /// </summary>
        public async Task<bool> ShowUpdateDialog(ModuleFirmwareStatus status)
        {
            switch (status)
            {
                case ModuleFirmwareStatus.NeedsRepair:
                    return await ShowRepairModuleDialogAsync();
                case ModuleFirmwareStatus.UpdateAvailable:
                    return await ShowUpdateFirmwareDialogAsync();
                default:
                    return false;
            }
           
        }

        private async Task<bool> ShowRepairModuleDialogAsync()
        {
            var repairTitle = Localisation.Firmware_Dialog_NeedsRepair_Title;
            var repairMessage = Localisation.Firmware_Dialog_NeedsRepair_Body;
            var repairText = Localisation.Firmware_Dialog_NeedsRepair_PrimaryCTA;
            
            // A single positive action shares the desktop instructions, with the Windows and Mac
            // links filled into the text template.
            await _dialogService.ShowOptionsAsync(repairTitle, repairMessage,
                actionOne: (repairText, async () =>
                {
                    var detailsText = string.Format(Localisation.Firmware_Share_Desktop_Text, Localisation.Firmware_Share_Desktop_Windows_Url, Localisation.Firmware_Share_Desktop_Mac_Url);
                    await _shareService.ShareText(Localisation.Firmware_Share_Desktop_Title, Localisation.Firmware_Share_Desktop_Body, detailsText);
                }),
                styleOne: ButtonStyle.Positive,
                icon: DialogIcon.Error);

            // True once the dialog call completes, whichever way it was closed.
            return true;
        }

        private async Task<bool> ShowUpdateFirmwareDialogAsync()
        {
            // Dont show if user has ignored this particular version of firmware
            {
                // Keys are built from this Module string. ResetSavedSettings builds them from
                // BravodexModule.Name, so both must give the same text or the reset misses these
                // entries.
                var ignoreVersion = GetModuleFirmwareSkip(_firmwareStatusService.Module);
                // The dialog is held back while the skipped version is at least the latest one.
                // For example, skipping 1.4 hides it while the latest is 1.4 but shows it again
                // once 1.5 is reported. Unknown, the default when nothing was saved, never holds
                // it back. The developer setting overrides both checks.
                if (ignoreVersion != FirmwareVersion.Unknown && ignoreVersion >= _firmwareStatusService.LatestVersion &&
                    !DeveloperSettings.AlwaysShowFirmwareUpdateDialog)
                    return false;
            }

            // Dont show if user has opted to be ignored pending next check
            {
                var checkDate = GetModuleFirmwareRemindMe(_firmwareStatusService.Module);
                // With no saved date the default is today at midnight, which is already before
                // Now, so the dialog shows. A saved remind-me date keeps it hidden until that
                // midnight passes.
                if (checkDate >= DateTime.Now && !DeveloperSettings.AlwaysShowFirmwareUpdateDialog)
                    return false;
            }

            var updateTitle = Localisation.Firmware_Dialog_UpdateAvailable_Title;
            // LatestVersion is formatted into the message, so it needs a readable string form.
            var updateMessage = string.Format(Localisation.Firmware_Dialog_UpdateAvailable_Message, _firmwareStatusService.LatestVersion);
            var updateSkip = Localisation.Firmware_Dialog_UpdateAvailable_Skip;
            var updateIgnoreForWeek = Localisation.Firmware_Dialog_UpdateAvailable_Ignore;
            var updateDetails = Localisation.Firmware_Dialog_UpdateAvailable_Details;
            
            // The two neutral buttons write the remind-me date or the skipped version and finish
            // at once. The positive button shares the same desktop instructions as the repair
            // dialog.
            await _dialogService.ShowOptionsAsync(updateTitle, updateMessage,
                actionOne: (updateIgnoreForWeek, () =>
                    {
                        SetModuleFirmwareRemindMe(_firmwareStatusService.Module);
                        return Task.CompletedTask;
                    }
                ),
                styleOne: ButtonStyle.Neutral,
                icon: DialogIcon.None,
                actionTwo: (updateSkip, () =>
                    {
                        SetModuleFirmwareSkip(_firmwareStatusService.Module, _firmwareStatusService.LatestVersion);
                        return Task.CompletedTask;
                    }
                ),
                styleTwo: ButtonStyle.Neutral,
                actionThree: (updateDetails, async () =>
                {
                    var detailsText = string.Format(Localisation.Firmware_Share_Desktop_Text, Localisation.Firmware_Share_Desktop_Windows_Url, Localisation.Firmware_Share_Desktop_Mac_Url);
                    await _shareService.ShareText(Localisation.Firmware_Share_Desktop_Title, Localisation.Firmware_Share_Desktop_Body, detailsText);
                }),
                styleThree: ButtonStyle.Positive,
                null,
                Orientation.Vertical,
                false,
                () => Task.CompletedTask);

            return true;
        }

        public void ResetSavedSettings()
        {
            // Remove date and ignore settings for all modules
            var modules = Mvx.IoCProvider?.Resolve<ICalnoFen>()?.CurrentModules ?? new List<BravodexModule>();
            foreach (var module in modules)
            {
                _preferencesService.Remove(GetModuleDateKey(module.Name));
                _preferencesService.Remove(GetModuleIgnoreKey(module.Name));
            }
        }
        
        #region Technical implementation

        /// <summary>
        /// Both keys put the module name between a shared prefix and a distinct suffix, so each
        /// module keeps its own date and ignore entries.
        /// </summary>
        private static string GetModuleDateKey(string module) => "FW_CHECK_" + module + "_DATE";
        private static string GetModuleIgnoreKey(string module) => "FW_CHECK_" + module + "_IGNORE";
        
        /// <summary>
        /// Stores a date-only value seven days ahead. For example, pressing it at 15:00 on the 3rd
        /// stores 00:00 on the 10th, so the dialog stays hidden until then.
        /// </summary>
        private void SetModuleFirmwareRemindMe(string module) => _preferencesService.Set(GetModuleDateKey(module), DateTime.Today.AddDays(7));
        private void SetModuleFirmwareSkip(string module, FirmwareVersion version) => _preferencesService.Set(GetModuleIgnoreKey(module), version);

        /// <summary>
        /// Unknown and today are the defaults when no entry exists, and the checks above treat both
        /// as not holding the dialog back.
        /// </summary>
        private FirmwareVersion GetModuleFirmwareSkip(string module) => _preferencesService.Get(GetModuleIgnoreKey(module), FirmwareVersion.Unknown);
        private DateTime GetModuleFirmwareRemindMe(string module) => _preferencesService.Get(GetModuleDateKey(module), DateTime.Today);

        #endregion
    }
}
