/*
 * Supplies a view model with no members beyond its base, taking only the navigation service.
 */
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Account
{
    public class WhyDoINeedAccountViewModel : BaseViewModel
    {
        public WhyDoINeedAccountViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

    }
}
