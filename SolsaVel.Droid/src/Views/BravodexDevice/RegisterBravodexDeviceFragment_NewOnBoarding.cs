/*
 * Android fragment for registering a device during the new onboarding flow, locked to portrait,
 * with a tutorial video and a recycler list bound through the fragment's binding context. The
 * presentation is chosen per request: a startup request gets a static presentation kept off the
 * back stack, and any other request gets a slide transition added to it. CreateView wires the list
 * adapter, and the video is paused and started again with the fragment's pause and resume.
 */
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using SolsaVel.Core.Services;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Droid.Controls;
using SolsaVel.Droid.Controls.Adapters;
using SolsaVel.Droid.Presenter;
using static Android.Views.View;

namespace SolsaVel.Droid.Views.BravodexDevice
{
    public class RegisterBravodexDeviceFragment_NewOnBoarding : BaseFragment<RegisterBravodexDeviceViewModel_NewOnBoarding>, IMvxOverridePresentationAttribute
    {
        IAppStartupService _appStartupService;
        IAppStartupService AppStartupService =>
            _appStartupService
            ??
            (_appStartupService = Mvx.IoCProvider.Resolve<IAppStartupService>());

        protected override int FragmentLayoutId => Resource.Layout.fragment_register_device_new_onboarding;
        protected override bool ForcePortrait => true;

        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            // The null-conditional chain makes a missing request or missing presentation values
            // count as a normal request, so the slide presentation is used.
            if (request?.PresentationValues?.ContainsKey("appstartup_start") == true)
            {
                return new BravodexStaticFragmentPresentationAttribute() { AddToBackStack = false };
            }

            return new BravodexSlideLeftRightFragmentPresentationAttribute() { AddToBackStack = true };
        }

        Controls.TutorialVideoView _videoView;
        MvvmCross.DroidX.RecyclerView.MvxRecyclerView _recyclerView;
        BravodexDeviceAdapter _recyclerAdapter;

        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _videoView = view.FindViewById<Controls.TutorialVideoView>(Resource.Id.videoView);

            _recyclerView = view.FindViewById<MvvmCross.DroidX.RecyclerView.MvxRecyclerView>(Resource.Id.recyclerView);
            // disable animations
            _recyclerView.SetItemAnimator(null);

            // The adapter shares the fragment's binding context so rows bind against the same
            // context; the cast throws if that context is not an Android binding context.
            _recyclerAdapter = new BravodexDeviceAdapter(Context, (IMvxAndroidBindingContext)BindingContext);

            _recyclerView.Adapter = _recyclerAdapter;
        }

        public override void OnPause()
        {
            base.OnPause();

            // The null check covers a pause before CreateView has found the video view.
            _videoView?.Pause();
        }

        public override void OnResume()
        {
            base.OnResume();

            _videoView?.Start();
        }
    }
}
