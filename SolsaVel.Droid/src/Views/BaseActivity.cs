// Base of SolsaVel.Droid's activities: the activity becomes the current one and shows its ActivityLayoutId.
using Android.OS;
using MvvmCross.DroidX.AppCompat;
using MvvmCross.ViewModels;
using Plugin.CurrentActivity;

namespace SolsaVel.Droid.Views
{
    public abstract class BaseActivity<TViewModel> : MvxAppCompatActivity<TViewModel> where TViewModel : class, IMvxViewModel
    {
        protected abstract int ActivityLayoutId { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Activity = this;
            SetContentView(ActivityLayoutId);
        }
    }
}
