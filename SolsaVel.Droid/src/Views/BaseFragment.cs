// Base of SolsaVel.Droid's fragments: inflates FragmentLayoutId through the binding context, gives the nav bar its custom left
// button, lets the screen find its views (CreateView) and bind them (BindView), and passes on keyboard changes while resumed.
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using SolsaVel.Droid.Controls;
using SolsaVel.Droid.Views.AppStartup;

namespace SolsaVel.Droid.Views
{
    public abstract class BaseFragment<TViewModel> : MvxFragment<TViewModel> where TViewModel : class, IMvxViewModel
    {
        protected abstract int FragmentLayoutId { get; }

        protected virtual bool ForcePortrait => false;

        protected virtual bool LockToCurrentOrientation => false;

        public NavigationBar NavBar { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = this.BindingInflate(FragmentLayoutId, container, false);
            NavBar = view.FindViewById<NavigationBar>(Resource.Id.navigation_bar);
            NavBar?.SetCustomLeftBarButton(CreateCustomLeftBarButton());
            CreateView(view);
            BindView();
            return view;
        }

        protected virtual void CreateView(View view) { }

        protected virtual void BindView() { }

        protected virtual Drawable CreateCustomLeftBarButton() => null;

        protected virtual void OnKeyboardVisibilityChanged(bool visible) { }

        public override void OnResume()
        {
            base.OnResume();
            if (Activity is AppStartupContainerActivity host)
                host.KeyboardVisibilityChanged = OnKeyboardVisibilityChanged;
        }

        public override void OnPause()
        {
            base.OnPause();
            if (Activity is AppStartupContainerActivity host && host.KeyboardVisibilityChanged == OnKeyboardVisibilityChanged)
                host.KeyboardVisibilityChanged = null;
        }
    }
}
