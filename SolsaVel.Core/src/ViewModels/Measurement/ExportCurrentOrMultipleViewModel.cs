/*
 * Offers a two-way export choice and closes with a CurrentOrMultipleResult. IsCurrent is true when
 * the current item is chosen and false when multiple items are chosen.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.BravodexDevice;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace SolsaVel.Core.ViewModels.Measurement
{
    /// <summary>
    /// The value returned to whoever awaited this view model. IsCurrent set to false means the
    /// multiple option was chosen.
    /// </summary>
    public class CurrentOrMultipleResult
    {
        public bool IsCurrent { get; set; }

        public CurrentOrMultipleResult(bool isCurrent)
        {
            IsCurrent = isCurrent;
        }
    }

    public class ExportCurrentOrMultipleViewModel : BaseViewModelResult<CurrentOrMultipleResult>
    {
        /// <summary>
        /// A plain property that raises no change notification. CurrentCommand reads it whenever
        /// its can-execute check is queried.
        /// </summary>
        public bool CanSelectCurrent { get; set; }
        
        private IMvxAsyncCommand _currentCommand;
        public IMvxAsyncCommand CurrentCommand =>
            _currentCommand ??= new MvxAsyncCommand(SelectCurrent, () => CanSelectCurrent);

        private IMvxAsyncCommand _multipleCommand;
        public IMvxAsyncCommand MultipleCommand =>
            _multipleCommand ??= new MvxAsyncCommand(SelectMultiple);

        public ExportCurrentOrMultipleViewModel(IMvxNavigationService navigationService) :
            base(navigationService)
        {
        }
        
        /// <summary>
        /// Both select methods close this view model and return the choice in the same way,
        /// differing only in the flag.
        /// </summary>
        private async Task SelectCurrent()
        {
            await CloseWithResult(new CurrentOrMultipleResult(true));
        }

        private async Task SelectMultiple()
        {
            await CloseWithResult(new CurrentOrMultipleResult(false));
        }
    }
}
