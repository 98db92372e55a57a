using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.AppStartup
{
    /// <summary>
    /// Host screen of the start activity; the start screens are shown inside it.
    /// </summary>
    public class AppStartupContainerViewModel : BaseViewModel
    {
        public AppStartupContainerViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }
    }
}
