/*
 * Shows the full welcome onboarding page: a body taken from a fixed localised string and its own
 * analytics page id, with all navigation and finish behaviour left to BaseOnBoardingViewModel.
 */
#region Usings

using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;

using MvvmCross.Navigation;

#endregion

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingFullWelcomeViewModel : BaseOnBoardingViewModel
    {
        #region Properties

        protected override string AnalyticsPageClosedId => $"OnBoardingFullWelcomeViewModel";
        /// <summary>
        /// This property is computed on every get and never raises a change notification.
        /// </summary>
        public string BodyText => Localisation.On_Boarding_Welcome_Full_Body;

        #endregion

        #region Constructors

        public OnBoardingFullWelcomeViewModel(IAccountService accountService, IAppStartupService appStartupService,
            IMvxNavigationService navigationService
        )
            : base(accountService, appStartupService, navigationService)
        {
        }

        #endregion
    }
}
