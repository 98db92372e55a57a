/*
 * Shows the layers onboarding layout and fades out on completion only when a parameter exists and
 * was not launched from the help menu.
 */
using SolsaVel.Core.ViewModels.OnBoarding;

namespace SolsaVel.Droid.Views.OnBoarding
{
    public class OnBoardingLayersFragment : BaseOnBoardingFragment<OnBoardingLayersViewModel>
    {
        #region Overrides

        protected override int FragmentLayoutId => Resource.Layout.fragment_onboarding_layers;
        protected override bool FadeOutOnComplete => ViewModel?.Parameter?.LaunchedFromHelpMenu == false;

        #endregion
    }
}
