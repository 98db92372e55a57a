/*
 * Backs the screen shown when a module's firmware is corrupt, with a result type of BoolReference
 * taken from its base class. Initialize sets the repair button's localised title, and the repair
 * command sends the user to the firmware update screen for the account's current module.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.BravodexDevice;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Common
{
    public class CorruptFirmwareViewModel : BaseViewModelResult<BoolReference>
    {

        public CorruptFirmwareViewModel(IAccountService accountService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _accountService = accountService;

        }



        private readonly IAccountService _accountService;

        private string _repairButtonTitle;
        /// <summary>
        /// The setter goes through SetProperty, which raises a change notification only when the
        /// value differs.
        /// </summary>
        public string RepairButtonTitle { get { return _repairButtonTitle; } set { SetProperty(ref _repairButtonTitle, value); } }
        

        private IMvxAsyncCommand _repairModuleComand;
        public IMvxAsyncCommand RepairModuleCommand
        {
            get
            {

                // The command is built on first use and cached, so bindings always get the same
                // instance.
                return _repairModuleComand = _repairModuleComand ?? new MvxAsyncCommand(OnRepairModule);
            }
        }

        public override Task Initialize()
        {
            // Set during Initialize, so bound views see the title before the screen appears.
            RepairButtonTitle = Localisation.Firmware_Dialog_NeedsRepair_PrimaryCTA;
            return base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        /// <summary>
        /// The repair runs through the firmware update screen for the account's current module.
        /// </summary>
        private async Task OnRepairModule()
        {

           // CurrentModule() is read when the command runs, so the module passed is whichever one
           // is current at that moment.
           await NavigationService.Navigate<UpdateFirmwareViewModel, BravodexModule>(_accountService.CurrentModule());
        }


    }
}
