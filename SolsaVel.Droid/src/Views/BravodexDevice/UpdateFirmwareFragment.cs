/*
 * Firmware-update screen bound to UpdateFirmwareViewModel, shown from a fixed layout and locked to
 * portrait. Its only custom behaviour swaps the exit animation for a slide-down when the
 * onboarding flag is set and the startup service reports completion.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;

using MvvmCross.Droid.Views.Attributes;

using SolsaVel.Core.Services;
using Android.Graphics;
using SolsaVel.Core.Helpers;
using SolsaVel.Core;
using SolsaVel.Droid.Presenter;
using SolsaVel.Core.ViewModels.BravodexDevice;

namespace SolsaVel.Droid.Views.BravodexDevice {
    [BravodexSlideLeftRightFragmentPresentation()]
    public class UpdateFirmwareFragment : BaseFragment<UpdateFirmwareViewModel> {
        IAppStartupService _appStartupService;
        /// <summary>
        /// Resolved from the MvvmCross container on first read and cached in the field, so later
        /// reads skip the lookup.
        /// </summary>
        IAppStartupService AppStartupService => _appStartupService = _appStartupService ?? MvvmCross.Mvx.IoCProvider.Resolve<IAppStartupService>();

        bool _didStartInOnBoarding;

        protected override int FragmentLayoutId => Resource.Layout.fragment_update_firmware;

        protected override bool ForcePortrait => true;

        protected override void CreateView(View view) {
            base.CreateView(view);
        }

        public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim) {
            var anim = base.OnCreateAnimation(transit, enter, nextAnim);

            if (_didStartInOnBoarding) {
                // A missing service counts as not complete. Only exit transitions, where enter is
                // false, are replaced.
                if ((AppStartupService?.Complete ?? false) && !enter) {
                    anim = AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_out_down);
                }
            }

            // In every other case the base class's animation is returned unchanged.
            return anim;
        }
    }
}
