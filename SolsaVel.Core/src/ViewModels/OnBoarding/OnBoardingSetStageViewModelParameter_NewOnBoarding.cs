/*
 * Carries the onboarding stage to open, on top of the base parameter, and adds that stage to the
 * base ToString text.
 */
#region Usings

using SolsaVel.Core.Settings;

#endregion

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingSetStageViewModelParameter_NewOnBoarding : OnBoardingViewModelParameter
    {
        public OnBoardingSettings.Stage_NewOnBoarding Stage { get; set; }

        public override string ToString()
        {
            return $"{base.ToString()}, Stage = {Stage}";
        }
    }
}
