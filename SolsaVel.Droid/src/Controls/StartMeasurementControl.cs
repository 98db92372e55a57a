/*
 * A frame control that shows a dimming overlay and four option panels, animates them in and out,
 * and turns a tap on a panel into its bound command. Open and Close flip IsOpen so repeated calls
 * do nothing, fade the overlay, run staggered panel animations and then call the open or close
 * callback. Touch handlers are attached only while the control sits in a window. A finger lifted
 * inside a panel's on-screen bounds runs that panel's command. The view references are looked up
 * once at construction and shared by every method.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Views;
using Android.Graphics;
using MvvmCross.Commands;
using Rect = Android.Graphics.Rect;

namespace SolsaVel.Droid.Controls
{
    /// <summary>
    /// Fixes the Java-side class name under which this managed type is registered.
    /// </summary>
    [Android.Runtime.Register("SolsaVel.Droid.Controls.StartMeasurementControl")]
    public class StartMeasurementControl : MvxFrameControl
    {
        private View _root;
        /// <summary>
        /// Dimming overlay behind the panels; Open and Close check it for null, while the four
        /// panel fields are used without checks.
        /// </summary>
        private View _lightsOut;
        private ViewGroup _openShapeRoot;
        private ViewGroup _closedShapeRoot;
        private ViewGroup _anglesRoot;
        private ViewGroup _distanceRoot;

        /// <summary>
        /// Guards Open and Close so each runs only on a real state change.
        /// </summary>
        public bool IsOpen { get; private set; }
        public Action OnCloseAction { get; set; }
        public Action OnOpenAction { get; set; }

        public IMvxCommand OpenShapeCommand { get; set; }
        public IMvxCommand ClosedShapeCommand { get; set; }
        public IMvxCommand DistanceCommand { get; set; }
        public IMvxCommand AnglesCommand { get; set; }

        public StartMeasurementControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialise();
        }

        void Initialise()
        {
            // Passing this as root attaches the layout to the control, so the lookups below find
            // its children.
            _root = View.Inflate(Context, Resource.Layout.frag_oriend_start_meas, this);
            _lightsOut = _root.FindViewById<View>(Resource.Id.review_lightsout);
            _openShapeRoot = _root.FindViewById<ViewGroup>(Resource.Id.fab_root_open);
            _closedShapeRoot = _root.FindViewById<ViewGroup>(Resource.Id.fab_root_closedshape);
            _anglesRoot = _root.FindViewById<ViewGroup>(Resource.Id.fab_root_angles);
            _distanceRoot = _root.FindViewById<ViewGroup>(Resource.Id.fab_root_distance);
        }

        public void Open()
        {
            if (IsOpen)
                return;

            IsOpen = true;

            Visibility = ViewStates.Visible;

            // Applies only to the overlay fade; the panels use their own 150 ms timing.
            var duration = 250;
            if (_lightsOut != null)
            {
                _lightsOut.Alpha = 0f;
                _lightsOut.Clickable = true;
                // Safe from double subscription because the IsOpen guard pairs every Open with one
                // Close, which removes the handler.
                _lightsOut.Click += FabLightsOut_Click;
                // A ViewPropertyAnimator starts on its own at the next frame, so no Start call is
                // needed.
                _lightsOut.Animate()
                    .Alpha(0.85f)
                    .SetInterpolator(new Android.Views.Animations.AccelerateDecelerateInterpolator())
                    .SetDuration(duration);
            }

            // Panels rise 24 px with start delays 50, 100, 150 and 200 ms, each lasting 150 ms;
            // the closed-shape panel starts at 200 ms and ends at 350 ms.
            ShowFabView(_anglesRoot, 24f, 50, 150);
            ShowFabView(_distanceRoot, 24f, 100, 150);
            ShowFabView(_openShapeRoot, 24f, 150, 150);
            ShowFabView(_closedShapeRoot, 24f, 200, 150);

            // Runs at once, before the animations finish.
            OnOpenAction?.Invoke();
        }

        public void Close()
        {
            if (!IsOpen)
                return;

            IsOpen = false;

            var duration = 250;
            if (_lightsOut != null)
            {
                _lightsOut.Clickable = false;
                _lightsOut.Click -= FabLightsOut_Click;
                _lightsOut.Animate()
                    .Alpha(0f)
                    .SetInterpolator(new Android.Views.Animations.AccelerateDecelerateInterpolator())
                    .SetDuration(duration);
            }

            // All four hide together with no delay and the same duration; only the last one's end
            // action sets the whole control to Gone.
            HideFabView(_anglesRoot, 24f, 0, 150);
            HideFabView(_distanceRoot, 24f, 0, 150);
            HideFabView(_openShapeRoot, 24f, 0, 150);
            HideFabView(_closedShapeRoot, 24f, 0, 150, () =>
            {
                Visibility = ViewStates.Gone;
            });

            // Like OnOpenAction, this fires before the hide animations end.
            OnCloseAction?.Invoke();
        }

        private void FabLightsOut_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Handlers are added here and removed on detach, so a view that is reattached never
            // receives them twice.
            _openShapeRoot.Touch += OnPanelTouchEvent;
            _closedShapeRoot.Touch += OnPanelTouchEvent;
            _distanceRoot.Touch += OnPanelTouchEvent;
            _anglesRoot.Touch += OnPanelTouchEvent;
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            _openShapeRoot.Touch -= OnPanelTouchEvent;
            _closedShapeRoot.Touch -= OnPanelTouchEvent;
            _distanceRoot.Touch -= OnPanelTouchEvent;
            _anglesRoot.Touch -= OnPanelTouchEvent;
        }

        /// <summary>
        /// Down shrinks the panel to 95%; Cancel or Outside restores it; Up restores it and selects
        /// the option only if the finger is still over the panel.
        /// </summary>
        private void OnPanelTouchEvent(object sender, View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    AnimateScale(sender as View, 0.95f);
                    break;
                case MotionEventActions.Outside:
                case MotionEventActions.Cancel:
                    AnimateScale(sender as View, 1f);
                    break;
                case MotionEventActions.Up:
                    AnimateScale(sender as View, 1f);
                    {
                        if (sender is View touchedView)
                        {
                            // GetDrawingRect gives view-local bounds, and the screen offset moves
                            // them into the same space as RawX/RawY. For example, a 200x80 panel
                            // at (40,600) gives (40,600)-(240,680), which contains a lift at
                            // (100,650).
                            var rect = new Rect();
                            var location = new int[2];
                            touchedView.GetDrawingRect(rect);
                            touchedView.GetLocationOnScreen(location);
                            rect.Offset(location[0], location[1]);
                            if (rect.Contains((int)e.Event.RawX, (int)e.Event.RawY))
                            {
                                SelectOption(sender as View);
                                e.Handled = true;
                            }
                        }
                    }
                    break;
            }
        }

        private void SelectOption(View view)
        {
            // Matches by reference, so at most one command runs; unset commands are skipped.
            if (view == _openShapeRoot)
            {
                OpenShapeCommand?.Execute();
            }
            if (view == _closedShapeRoot)
            {
                ClosedShapeCommand?.Execute();
            }
            if (view == _distanceRoot)
            {
                DistanceCommand?.Execute();
            }
            if (view == _anglesRoot)
            {
                AnglesCommand?.Execute();
            }
        }

        /// <summary>
        /// Takes 100 ms; a null view, from a sender that is not a View, is ignored.
        /// </summary>
        void AnimateScale(View view, float to)
        {
            if (view != null)
            {
                view.ClearAnimation();
                view.Animate()
                    .ScaleX(to).ScaleY(to)
                    .SetInterpolator(new Android.Views.Animations.AccelerateDecelerateInterpolator())
                    .SetDuration(100)
                    .Start();
            }
        }

        /// <summary>
        /// Resets the view to transparent and height pixels lower, then fades it in and slides it
        /// up; onFinish runs in the end action.
        /// </summary>
        private void ShowFabView(View view, float height, long delay, long duration = 150, Action onFinish = null)
        {
            view.Visibility = ViewStates.Visible;
            view.Alpha = 0f;
            view.TranslationY = height;
            view.Animate()
                .Alpha(1f)
                .SetInterpolator(new Android.Views.Animations.DecelerateInterpolator())
                .SetStartDelay(delay)
                .SetDuration(duration)
                .TranslationY(0f)
                .WithEndAction(new Java.Lang.Runnable(() => { onFinish?.Invoke(); }));
        }

        private void HideFabView(View view, float height, long delay, long duration = 150, Action onFinish = null)
        {
            // Returns before any end action is scheduled, so onFinish runs only for a panel that
            // was showing.
            if (view.Visibility == ViewStates.Gone)
                return;

            // Starts from the fully shown state even if a show animation was still running.
            view.Visibility = ViewStates.Visible;
            view.Alpha = 1f;
            view.TranslationY = 0f;
            view.Animate()
                .Alpha(0f)
                .TranslationY(height)
                .SetInterpolator(new Android.Views.Animations.AccelerateInterpolator())
                .SetStartDelay(delay)
                .SetDuration(duration)
                .WithEndAction(new Java.Lang.Runnable(() =>
                {
                    if (view != null)
                        view.Visibility = ViewStates.Gone;
                    onFinish?.Invoke();
                }));
        }
    }
}
