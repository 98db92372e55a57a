using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.ViewModels.BravodexDevice;

namespace SolsaVel.Core.ViewModels.Common
{
    /// <summary>
    /// Shown instead of a measurement when the account has no module. It offers adding one and
    /// returns true once the account has a module when it comes back into view.
    /// </summary>
    public class NoModuleInAccountViewModel : BaseViewModelReturn<bool>
    {
        private readonly ICalnoFen _deviceController;
        private IMvxAsyncCommand _addDeviceCommand;

        public IMvxAsyncCommand AddDeviceCommand => _addDeviceCommand ??= new MvxAsyncCommand(() => NavigationService.Navigate<RegisterBravodexDeviceViewModel>());

        public NoModuleInAccountViewModel(ICalnoFen deviceController, IMvxNavigationService navigationService) : base(navigationService)
        {
            _deviceController = deviceController;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (_deviceController.HasBravodexModule()) CloseWithResult(true);
        }
    }
}
