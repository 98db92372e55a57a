/*
 * Offers two choices and closes with a SaveTypeEnum: Save returns Save alone, and SaveAs returns
 * SaveAs and AsCopy combined with a bitwise OR.
 */
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Measurement {
    public class SaveTypeViewModel : BaseViewModelReturn<MeasurementLoadResult, SaveTypeEnum> {
        MvxCommand _saveCommand;
        /// <summary>
        /// Both commands are created lazily on first access and then reused.
        /// </summary>
        public virtual MvxCommand SaveCommand => _saveCommand ?? (_saveCommand = new MvxCommand(Save));

        MvxCommand _saveAsCommand;
        public virtual MvxCommand SaveAsCommand => _saveAsCommand ?? (_saveAsCommand = new MvxCommand(SaveAs));

        public SaveTypeViewModel(IMvxNavigationService navigationService) : base(navigationService) { }

        void Save() {
            CloseWithResult(SaveTypeEnum.Save);
        }

        void SaveAs() {
            CloseWithResult(SaveTypeEnum.SaveAs | SaveTypeEnum.AsCopy);
        }
    }
}
