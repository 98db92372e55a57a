#region Usings

using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;

using MvvmCross.Navigation;

#endregion

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    /// <summary>
    /// Short welcome text; same shape as the full welcome screen.
    /// </summary>
    public class OnBoardingLiteWelcomeViewModel : BaseOnBoardingViewModel
    {
        #region Properties

        protected override string AnalyticsPageClosedId => $"OnBoardingLiteWelcomeViewModel";
        public string BodyText => Localisation.On_Boarding_Welcome_Lite_Body;

        #endregion

        #region Constructors

        public OnBoardingLiteWelcomeViewModel(IAccountService accountService, IAppStartupService appStartupService,
            IMvxNavigationService navigationService
        )
            : base(accountService, appStartupService, navigationService)
        {
        }

        #endregion
    }
}
