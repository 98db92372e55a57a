/*
 * Shows a static bullet-point onboarding page whose forward and back actions both go through the
 * app startup service rather than the base navigation.
 */
#region Usings

using System.Threading.Tasks;

using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;

using MvvmCross.Navigation;

#endregion

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingBulletPointsViewModel : BaseOnBoardingViewModel
    {
        #region Properties

        protected override string AnalyticsPageClosedId => $"OnBoardingBulletPointsViewModel";

        #endregion

        #region Constructors

        public OnBoardingBulletPointsViewModel(IAccountService accountService, IAppStartupService appStartupService,
            IMvxNavigationService navigationService)
            : base(accountService, appStartupService, navigationService)
        {
        }

        #endregion

        #region Methods

        public Task GoBack()
        {
            // Passes -1 to TriggerNewOnBoarding; that argument is the only difference from
            // OnFinish, which calls it with none.
            return _appStartupService.TriggerNewOnBoarding(-1);
        }

        #endregion

        #region Overrides

        protected override Task OnFinish()
        {
            // Replaces the base finish entirely; base.OnFinish is not called.
            return _appStartupService.TriggerNewOnBoarding();
        }

        #endregion
    }
}
