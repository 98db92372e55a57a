// Base of the onboarding steps: a step that asks for it fades out as it leaves instead of playing its presentation's exit.
using Android.Views.Animations;
using MvvmCross.ViewModels;

namespace SolsaVel.Droid.Views.OnBoarding
{
    public abstract class BaseOnBoardingFragment<TViewModel> : BaseFragment<TViewModel> where TViewModel : class, IMvxViewModel
    {
        protected virtual bool FadeOutOnComplete => false;

        public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
            => !enter && FadeOutOnComplete ? AnimationUtils.LoadAnimation(Activity, Resource.Animation.fade_out) : base.OnCreateAnimation(transit, enter, nextAnim);
    }
}
