/*
 * Confirms that a module was added by filling a header and a title that contains the module's
 * display name. When the user continues, it reads the device's current double-tap level and then
 * its firmware version from the firmware status service. From those it either goes to the turn-on
 * method instructions or opens the turn-on method picker in the new-device context.
 */
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Strings;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.BravodexDevice
{
    public class BravodexDeviceAddedViewModel : BaseViewModel<BravodexModule>
    {
        private readonly IBluetoothFirmwareStatusService _bluetoothFirmwareStatusService;

        private IMvxCommand _continueCommand;
        /// <summary>
        /// Created on first access and reused afterwards, so every binding gets the same command
        /// instance.
        /// </summary>
        public IMvxCommand ContinueCommand => _continueCommand ?? (_continueCommand = new MvxAsyncCommand(OnContinue));

        private string _header;
        public string Header { get => _header; set => SetProperty(ref _header, value); }

        private string _title;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public BravodexDeviceAddedViewModel(IBluetoothFirmwareStatusService bluetoothFirmwareStatusService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _bluetoothFirmwareStatusService = bluetoothFirmwareStatusService;
        }

        public override Task Initialize()
        {
            Header = Localisation.Device_Added_Header;
            // A null parameter does not throw here: the null-conditional yields null, and
            // string.Format writes a null argument as empty text.
            Title = string.Format(Localisation.Device_Added_Title, Parameter?.DisplayName);

            return base.Initialize();
        }

        /// <summary>
        /// Overrides the base back command with null, so nothing is bound for a back action on this
        /// screen.
        /// </summary>
        public override MvxAsyncCommand BackCommand => null;

        private async Task OnContinue()
        {
            var turnOnMethod = await _bluetoothFirmwareStatusService.GetCurrentDoubleTapLevelAsync(CancellationToken.None);
            var firmware = await _bluetoothFirmwareStatusService.GetCurrentFirmwareVersionAsync(CancellationToken.None);
            // The method choice is offered only on a BravodexOne SKU at or above
            // RotateSupportEnabled firmware.
            var showTurnOnMethodScreen = firmware >= FirmwareVersion.RotateSupportEnabled && firmware.Sku == Bluetooth.Services.BluetoothConstants.BravodexSku.BravodexOne;

            // The picker is skipped when the device is Pro, is already on Rotate, or does not
            // qualify for the choice. For example, a BravodexOne at RotateSupportEnabled on a tap
            // level goes to the picker, while the same module already on Rotate goes straight to
            // the instructions.
            if (_bluetoothFirmwareStatusService.IsPro || turnOnMethod == Bluetooth.Models.DoubleTapLevel.Rotate || !showTurnOnMethodScreen) // Pro device already has a TOM
                await NavigationService.Navigate<TurnOnMethodInstructionViewModel>();
            else
            {
                // With a null module the picker falls back to the controller's current module.
                // With no current level it starts with Rotate selected and treats any result as a
                // change.
                var param = new ChangeTurnOnMethodParameter(null, OnBoarding.Context.NewDevice); // Navigate to set it

                await NavigationService.Navigate<ChangeTurnOnMethodViewModel, ChangeTurnOnMethodParameter>(param);
            }
        }
    }
}
