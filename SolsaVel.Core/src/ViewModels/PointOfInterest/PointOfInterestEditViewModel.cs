/*
 * Edit dialog for a point of interest that hands its outcome back through CloseWithResult.
 * Confirming returns the entered name, and deleting returns a result whose POIName is null.
 * PointOfInterestResultAndParam serves as both the navigation parameter type and the result type.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.PointOfInterest
{
    public class PointOfInterestResultAndParam
    {
        public string POIName { get; set; }

        public PointOfInterestResultAndParam(string POIName)
        {
            this.POIName = POIName;
        }
    }

    public class PointOfInterestEditViewModel : BaseViewModelReturn<PointOfInterestResultAndParam, PointOfInterestResultAndParam>
    {
        IMvxAsyncCommand<string> _confirmCommand;
        IMvxAsyncCommand _deleteCommand;

        public IMvxAsyncCommand<string> ConfirmCommand =>
            _confirmCommand ??= new MvxAsyncCommand<string>(OnConfirm);

        public IMvxAsyncCommand DeleteCommand =>
            _deleteCommand ??= new MvxAsyncCommand(OnDelete);

        public PointOfInterestEditViewModel(IMvxNavigationService navigationService) : base(navigationService) { }

        private async Task OnConfirm(string poiName)
        {
            await CloseWithResult(new PointOfInterestResultAndParam(poiName));
        }

        /// <summary>
        /// The delete outcome is carried only by the null name; there is no separate flag.
        /// </summary>
        private async Task OnDelete()
        {
            await CloseWithResult(new PointOfInterestResultAndParam(null));
        }
    }
}
