/*
 * After a device is added, shows a header and, on continue, branches on firmware status. Pro
 * firmware opens the on-boarding timer bar in the NewDevice context. Otherwise the stack pops back
 * to SelectBravodexDeviceViewModel, whose ViewAppearing reloads its module list.
 */
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.OnBoarding;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;

namespace SolsaVel.Core.ViewModels.BravodexDevice
{
    public class TurnOnMethodInstructionViewModel : BaseViewModel
    {
        private readonly IBluetoothFirmwareStatusService _bluetoothFirmwareStatusService;
        private IMvxCommand _continueCommand;
        private string _header;

        public IMvxCommand ContinueCommand =>
            _continueCommand ?? (_continueCommand = new MvxAsyncCommand(OnContinue));

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }
        
        public TurnOnMethodInstructionViewModel(
            IBluetoothFirmwareStatusService bluetoothFirmwareStatusService,
            IMvxNavigationService navigationService) : base(navigationService)
        {
            _bluetoothFirmwareStatusService = bluetoothFirmwareStatusService;
        }

        public override Task Initialize()
        {
            Header = Localisation.Device_Added_Header;
            return base.Initialize();
        }

        private async Task OnContinue()
        {
            if (_bluetoothFirmwareStatusService.IsPro)
            {
                // The view model is built through the IoC container so its dependencies are
                // injected, and Context is set on that instance before navigating to it.
                var timerBarViewModel = MvxIoCProvider.Instance.IoCConstruct<OnBoardingTimerBarViewModel>();
                timerBarViewModel.Context = Context.NewDevice;
                
                await NavigationService.Navigate(timerBarViewModel);
            }
            else
            {
                // Pops back to the existing selection screen instead of pushing a new one.
                await NavigationService.ChangePresentation(
                    new MvxPopPresentationHint(typeof(SelectBravodexDeviceViewModel), true));
            }
        }
    }
}
