/*
 * Shows the closing onboarding page with a fixed localised body and, when the user finishes,
 * records an onboarding-finished analytics event before handing over to the base OnFinish.
 */
#region Usings

using System.Threading.Tasks;

using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;

using MvvmCross.Navigation;

#endregion

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingFinishedViewModel : BaseOnBoardingViewModel
    {
        #region Properties

        protected override string AnalyticsPageClosedId => $"OnBoardingFinishedViewModel";
        public string BodyText => Localisation.On_Boarding_Finish_Body;

        #endregion

        #region Constructors

        public OnBoardingFinishedViewModel(IAccountService accountService, IAppStartupService appStartupService,
            IMvxNavigationService navigationService
        )
            : base(accountService, appStartupService, navigationService)
        {
        }

        protected override Task OnFinish()
        {
            // Logs the On_Boarding event with the finished key set to bool.TrueString, which is
            // "True". Because this runs first, the event is recorded even if base.OnFinish then
            // fails.
            AnalyticsService.Track(AnalyticsConstants.On_Boarding, (AnalyticsConstants.On_Boarding_Finished, bool.TrueString));

            return base.OnFinish();
        }

        #endregion
    }
}
