/*
 * An abstract floating action menu control: it inflates the layout named by the subclass's
 * LayoutID and finds a main button plus a hint view, and the subclass's InitialiseFabOptions fills
 * three index-aligned arrays of option views. Touching the main button scales and tints it, then
 * toggles the menu through the abstract OnToggleFabOpen or OnToggleFabClose. OpenFab and CloseFab
 * are the shared animation helpers those hooks can call; they set Open, fade sibling views in the
 * parent and reveal or hide the option views in a staggered sequence. Touch handlers are added on
 * attach and removed on detach, and releasing an option closes the menu before passing its tap
 * region to OnFabOptionSelected.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross.Binding.Bindings;
using MvvmCross.Platforms.Android.Binding.Views;
using static AndroidX.Core.Content.ContextCompat;

namespace SolsaVel.Droid.Controls
{
    public abstract class FabControl : MvxFrameControl
    {
        
        //==============================================================
        // Properties.
        //==============================================================

        public bool Open { get; private set; }

        public bool FadeNavBar { get; set; }

        public View MainFabButton => _mainFabRoot;

        //==============================================================
        // Constructor.
        //==============================================================

        public FabControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Runs from the base constructor, so the subclass's LayoutID and InitialiseFabOptions
            // overrides execute before the subclass constructor body; subclass field initialisers
            // have already run at this point, but assignments in its constructor body have not.
            Initialise(attrs);
        }

        //==============================================================
        // Methods.
        //==============================================================

        void Initialise(IAttributeSet attrs)
        {
            // Passing this as the root attaches the inflated views under this control; the lookups
            // below search from the returned view.
            _root = Inflate(Context, LayoutID, this);

            // Find view references.
            _fabHintText = _root.FindViewById<View>(Resource.Id.headerText);
            // FindViewById returns null when an ID is missing from the layout, which is why later
            // methods check _mainFabRoot before using it.
            _mainFabRoot = _root.FindViewById<View>(Resource.Id.FabMainAction);
            _mainFabText = _root.FindViewById<TextView>(Resource.Id.FabMainText);
            _mainFabIcon = _root.FindViewById<ImageView>(Resource.Id.FabMainIcon);

            // Initialise control type.
            InitialiseFabOptions(attrs);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            if (_mainFabRoot != null) {
                // Handlers are added here and removed in OnDetachedFromWindow, so each attach is
                // paired with one detach and repeated attach cycles do not stack duplicate
                // subscriptions.
                _mainFabRoot.Touch += OnFabTouchEvent;
            }

            // The tap regions were filled by InitialiseFabOptions during construction, so they
            // exist by the time the view is attached.
            if (_fabTapRegions != null) {
                foreach (View fabTapRegion in _fabTapRegions) {
                    if (fabTapRegion != null) {
                        fabTapRegion.Touch += OnFabOptionClicked;
                    }
                }
            }
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            if (_mainFabRoot != null) {
                _mainFabRoot.Touch -= OnFabTouchEvent;
            }

            if (_fabTapRegions != null) {
                foreach (View fabTapRegion in _fabTapRegions) {
                    if (fabTapRegion != null) {
                        fabTapRegion.Touch -= OnFabOptionClicked;
                    }
                }
            }
        }

        void OnFabTouchEvent(object sender, TouchEventArgs e)
        {
            // A press shrinks and dims the button; any ending action, including Cancel, restores
            // it and toggles the menu, so a cancelled gesture still opens or closes it.
            switch (e.Event.Action) {
                case MotionEventActions.Down:
                case MotionEventActions.ButtonPress:
                    ScaleDownOnPress();
                    ChangeBackgroundTintOnPress(sender as View, Resource.Color.deactivatedButton);
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.ButtonRelease:
                    ScaleUpOnRelease();
                    ChangeBackgroundTintOnPress(sender as View, Resource.Color.hintGrey);
                    ToggleFab();
                    break;
                case MotionEventActions.Move:
                    break;
            }
        }

        void ScaleDownOnPress()
        {
            // ScaleXBy takes a delta, so subtracting the current scale lands on 0.9 from any
            // start: at rest 1.0 the delta is -0.1.
            _mainFabRoot.Animate()
                .ScaleXBy(0.9f - _mainFabRoot.ScaleX)
                .ScaleYBy(0.9f - _mainFabRoot.ScaleY)
                .SetInterpolator(new DecelerateInterpolator())
                .SetDuration(150)
                .Start();
        }

        void ScaleUpOnRelease()
        {
            _mainFabRoot.Animate()
                .ScaleXBy(1f - _mainFabRoot.ScaleX)
                .ScaleYBy(1f - _mainFabRoot.ScaleY)
                .SetInterpolator(new AccelerateInterpolator())
                .SetDuration(150)
                .Start();
        }

        void ChangeBackgroundTintOnPress (View fab, int colorId)
        {
            if (fab == null) {
                return;
            }

            // The sender is cast with "as", so a non-View sender arrives here as null and is
            // ignored by the guard above.
            fab.BackgroundTintList = GetColorStateList(Context, colorId);
        }

        public void Dismiss()
        {
            // Calls the close hook without checking Open, so it also runs when the menu is already
            // closed.
            OnToggleFabClose();
        }

        public void HideFab()
        {
            if (_mainFabRoot == null) {
                return;
            }

            // The menu is closed first so its option views are not left showing on screen after
            // the main button has shrunk away.
            if (Open) {
                ToggleFab();
            }

            _mainFabRoot.Clickable = false;
            _mainFabRoot.Enabled = false;

            // Scaling to 0 hides the button while its Visibility is left unchanged, so it keeps
            // its place in the layout; Clickable and Enabled are cleared so it ignores touches
            // meanwhile.
            _mainFabRoot.Animate()
                .ScaleXBy(0 - _mainFabRoot.ScaleX)
                .ScaleYBy(0 - _mainFabRoot.ScaleY)
                .SetInterpolator(new DecelerateInterpolator())
                .SetDuration(150)
                .Start();
        }

        public void ShowFab()
        {
            if (_mainFabRoot == null) {
                return;
            }

            // Only restores the main button; an open menu is not reopened.
            _mainFabRoot.Clickable = true;
            _mainFabRoot.Enabled = true;

            _mainFabRoot.Animate()
                .ScaleXBy(1 - _mainFabRoot.ScaleX)
                .ScaleYBy(1 - _mainFabRoot.ScaleY)
                .SetInterpolator(new AccelerateInterpolator())
                .SetDuration(150)
                .Start();

        }

        void ToggleFab()
        {
            if (_mainFabRoot == null) {
                return;
            }

            // Open only changes inside OpenFab and CloseFab, so the branch taken depends on the
            // subclass hooks calling those helpers.
            if (!Open) {
                OnToggleFabOpen();
            } else {
                OnToggleFabClose();
            }
        }

        /// <summary>
        /// Subclass hooks, called right after Open changes and before any sibling or option
        /// animation is started.
        /// </summary>
        protected virtual void ExtraOpenFabAnimation() {}
        protected virtual void ExtraCloseFabAnimation() {}

        protected void OpenFab()
        {
            if (_mainFabRoot == null) {
                return;
            }

            // Open is set before any animation starts, so a ToggleFab call arriving mid-animation
            // already takes the close branch.
            Open = true;
            ExtraOpenFabAnimation();

            // Animate other User Interface elements as well.
            long animationLength = _fabTapRegions.Length * 50 + 200;
            // The animation length grows with the option count: six regions give 6 * 50 + 200 =
            // 500 ms, which covers the last reveal starting at 300 ms and running 150 ms. If
            // Parent is not a ViewGroup, ChildCount is null, "i < null" is false and no sibling is
            // touched.
            for (int i = 0; i < (Parent as ViewGroup)?.ChildCount; i++) {
                View child = (Parent as ViewGroup)?.GetChildAt(i);
                if (child == null) {
                    continue;
                }

                // This control is skipped so the menu itself stays fully opaque while everything
                // around it dims.
                if (child == this) {
                    continue;
                }

                // NavigationBar siblings only dim when FadeNavBar is set.
                if ((child is NavigationBar) && !FadeNavBar) {
                    continue;
                }

                // Hidden or fully transparent siblings are skipped so dimming never makes them
                // partly visible.
                if (child.Visibility == ViewStates.Visible &&
                    child.Alpha != 0f) {
                    child.Animate()
                        .Alpha(0.25f)
                        .SetInterpolator(new AccelerateDecelerateInterpolator())
                        .SetDuration(animationLength);
                }
            }

            // Animate extra views, e.g. StandardKeyboard background views.
            if (_lightsOutView != null) {
                _lightsOutView.SetBackgroundColor(new Color(AndroidX.Core.Content.ContextCompat.GetColor(Context, Resource.Color.hintGrey))); 
                _lightsOutView.Visibility = ViewStates.Visible;
                _lightsOutView.Clickable = true;
                _lightsOutView.Click += FabLightsOut_Click;
                _lightsOutView.Animate()
                    .Alpha(0.66f)
                    .SetInterpolator(new AccelerateDecelerateInterpolator())
                    .SetDuration(animationLength);
            }

            // Reveal mini FABs in sequence.
            for (int i = 0; i < _fabTapRegions.Length; i++) {
                // Provide option to hide some FABs, e.g. the currently active option.
                if (!ShouldRevealFabOption(i)) {
                    // Skipped options keep whatever Visibility they already had.
                    continue;
                }

                // Option i waits (i + 1) * 50 ms, so the first starts at 50 ms and the sixth at
                // 300 ms; icon, label and tap region share that delay and rise together from one
                // region height below. A region that has not been laid out reports height 0, and
                // ShowFabView then falls back to the main button height.
                ShowFabView(_fabIcons[i], _fabTapRegions[i].Height, (i + 1) * 50, 150);
                ShowFabView(_fabLabels[i], _fabTapRegions[i].Height, (i + 1) * 50, 150);
                ShowFabView(_fabTapRegions[i], _fabTapRegions[i].Height, (i + 1) * 50, 150);
            }

            // Show the hint text.
            ShowFabView(_fabHintText, 64, 0, animationLength);
        }

        /// <summary>
        /// Lets subclasses leave an index out of the reveal.
        /// </summary>
        protected virtual bool ShouldRevealFabOption(int index)
        {
            // By default reveals all FABs.
            return true;
        }

        protected void CloseFab()
        {
            if (_mainFabRoot == null) {
                return;
            }

            Open = false;
            ExtraCloseFabAnimation();

            // Animate other User Interface elements as well.
            long animationLength = _fabTapRegions.Length * 50 + 200;
            // Visible siblings are animated back to full opacity, not to the alpha they had before
            // opening.
            for (int i = 0; i < (Parent as ViewGroup)?.ChildCount; i++) {
                View child = (Parent as ViewGroup)?.GetChildAt(i);
                if (child == null) {
                    continue;
                }

                if (child == this) {
                    continue;
                }

                if ((child is NavigationBar) && !FadeNavBar) {
                    continue;
                }

                if (child.Visibility == ViewStates.Visible &&
                    child.Alpha != 0f) {
                    child.Animate()
                        .Alpha(1f)
                        .SetInterpolator(new AccelerateDecelerateInterpolator())
                        .SetDuration(animationLength);
                }
            }

            // Animate extra views, e.g. StandardKeyboard background views.
            if (_lightsOutView != null) {
                _lightsOutView.Clickable = false;
                _lightsOutView.Click -= FabLightsOut_Click;
                _lightsOutView.Animate()
                    .Alpha(0f)
                    .SetInterpolator(new AccelerateDecelerateInterpolator())
                    .SetDuration(animationLength)
                    .WithEndAction(new Java.Lang.Runnable(() => {
                        _lightsOutView.Visibility = ViewStates.Gone;
                    }));
            }

            // Hide mini FABs in sequence.
            for (int i = 0; i < _fabTapRegions.Length; i++) {
                // The stagger is reversed: with six regions, index 0 waits 300 ms and index 5
                // waits 50 ms, so the last option hides first. ShouldRevealFabOption is not
                // consulted here; options that were never revealed stay Gone and are skipped by
                // HideFabView.
                HideFabView(_fabIcons[i], _fabTapRegions[i].Height, (_fabTapRegions.Length - i) * 50, 150);
                HideFabView(_fabLabels[i], _fabTapRegions[i].Height, (_fabTapRegions.Length - i) * 50, 150);
                HideFabView(_fabTapRegions[i], _fabTapRegions[i].Height, (_fabTapRegions.Length - i) * 50, 150);
            }

            // Hide the hint text.
            HideFabView(_fabHintText, 64, 0, animationLength);
        }

        void FabLightsOut_Click(object sender, EventArgs e)
        {
            ToggleFab();
        }

        void ShowFabView(View view, float height, long delay, long duration = 150)
        {
            // A height of 0 would give no slide, so the main button height is used as the offset
            // instead.
            if (height == 0f) {
                height = _mainFabRoot.Height;
            }

            // The view is reset to transparent and shifted down first, so it always animates in
            // from the same start even if a hide animation was still running.
            view.Visibility = ViewStates.Visible;
            view.Alpha = 0f;
            view.TranslationY = height;
            view.Animate()
                .Alpha(1f)
                .SetInterpolator(new DecelerateInterpolator())
                .SetStartDelay(delay) // Anim start delay
                .SetDuration(duration)
                .TranslationY(0f);
        }

        void HideFabView(View view, float height, long delay, long duration = 150)
        {
            // Views that are already Gone are left alone so options that were never shown do not
            // flash in and out.
            if (view.Visibility == ViewStates.Gone) {
                return;
            }

            view.Visibility = ViewStates.Visible;
            view.Alpha = 1f;
            view.TranslationY = 0;
            view.Animate()
                .Alpha(0f)
                .TranslationY(height)
                .SetInterpolator(new AccelerateInterpolator())
                .SetStartDelay(delay) // Anim start delay
                .SetDuration(duration)
                .WithEndAction(new Java.Lang.Runnable (() => {
                    // Setting Gone when the fade finishes takes the view out of layout and touch
                    // handling.
                    view.Visibility = ViewStates.Gone;
                }));
        }

        void OnFabOptionClicked(object sender, TouchEventArgs e)
        {
            //Find view that was pressed.
            View fabIcon = null;
            // The touched region is matched by reference; if nothing matches, all three stay null,
            // the tint calls do nothing, but a release still closes the menu and passes null to
            // OnFabOptionSelected.
            View fabLabel = null;
            View fabTapRegion = null;
            for (int i = 0; i < _fabTapRegions.Length; i++) {
                if (sender == _fabTapRegions[i])
                {
                    fabTapRegion = _fabTapRegions[i];
                    fabIcon = _fabIcons[i];
                    fabLabel = _fabLabels[i];
                }
            }

            switch (e.Event.Action) {
                case MotionEventActions.Down:
                case MotionEventActions.ButtonPress:
                    ChangeBackgroundTintOnPress(fabIcon, Resource.Color.textBackground);
                    ChangeBackgroundTintOnPress(fabLabel, Resource.Color.textBackground);
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.ButtonRelease:
                    ChangeBackgroundTintOnPress(fabIcon, Resource.Color.containerHighlight);
                    ChangeBackgroundTintOnPress(fabLabel, Resource.Color.containerHighlight);
                    // CloseFab is called directly rather than through OnToggleFabClose, so the
                    // subclass close hook does not run on selection.
                    CloseFab();
                    OnFabOptionSelected(fabTapRegion);
                    break;
                case MotionEventActions.Move:
                    break;
            }
        }

        //==============================================================
        // Abstract methods.
        //==============================================================

        public abstract int LayoutID { get; }
        /// <summary>
        /// Called from the constructor; it must fill _fabTapRegions, _fabIcons and _fabLabels with
        /// equal lengths, because OpenFab, CloseFab and OnFabOptionSelected all index them
        /// together.
        /// </summary>
        protected abstract void InitialiseFabOptions(IAttributeSet attrs);
        /// <summary>
        /// Called by ToggleFab while Open is false; OnToggleFabClose is called while it is true and
        /// by Dismiss.
        /// </summary>
        protected abstract void OnToggleFabOpen();
        protected abstract void OnToggleFabClose();
        /// <summary>
        /// Receives the released tap region, or null when the touched view was not matched.
        /// </summary>
        protected abstract void OnFabOptionSelected(View fabTapRegion);

        //==============================================================
        // References.
        //==============================================================

        protected View _root;
        View _lightsOutView;
        View _fabHintText;
        protected View _mainFabRoot;
        protected TextView _mainFabText;
        protected ImageView _mainFabIcon;
        /// <summary>
        /// Index-aligned arrays: entry i of each belongs to the same menu option.
        /// </summary>
        protected View[] _fabTapRegions;
        protected View[] _fabLabels;
        protected View[] _fabIcons;
    }
}
