/*
 * Runs one onboarding step built around a single area button that slides in and out and reacts to
 * touch. The binding set feeds the view model's enabled flag into AreaButtonEnabled and hands over
 * the toggle command. AreaButtonEnabled slides the button and its label between a 100 dp offset
 * and their resting place. While the fragment is resumed, a press shrinks the button and a release
 * scales it back. A release still over the button also flashes its background and runs the toggle
 * command, so the view model decides the new state and sends it back through the binding.
 */
using Android.Animation;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding.BindingContext;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Droid.Utilities;
using System.Windows.Input;
using Color = Android.Graphics.Color;

namespace SolsaVel.Droid.Views.OnBoarding
{
    public class OnBoardingAreaFragment : BaseOnBoardingFragment<OnBoardingAreaViewModel>
    {
        #region Child Views

        private ImageView _areaButton;
        private TextView _areaButtonLabel;

        #endregion

        #region Backing Fields

        /// <summary>
        /// Holds the last value the binding pushed; the setter also starts the slide, so this is
        /// more than storage.
        /// </summary>
        private bool _areaButtonEnabled;

        #endregion

        #region Overrides

        protected override int FragmentLayoutId => Resource.Layout.fragment_onboarding_area;

        #endregion

        #region Properties

        public ICommand OnToggleAreaCommand { get; set; }

        public bool AreaButtonEnabled
        {
            get => _areaButtonEnabled;
            // Stops any running slide, then moves both views over 350 ms: true sends them to
            // translation 0, false back to 100 dp along X. The views are used without null checks,
            // so this must only be set after CreateView has found them.
            set
            {
                _areaButtonEnabled = value;
                _areaButton.ClearAnimation();
                _areaButtonLabel.ClearAnimation();

                var yOnState = 0;
                var yOffState = Dimensions.DPtoPX(100);
                _areaButton.Animate().TranslationX(value ? yOnState : yOffState).SetDuration(350).Start();
                _areaButtonLabel.Animate().TranslationX(value ? yOnState : yOffState).SetDuration(350).Start();
            }
        }

        #endregion

        #region Private Methods
        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _areaButton = view.FindViewById<ImageView>(Resource.Id.areaButton);
            _areaButtonLabel = view.FindViewById<TextView>(Resource.Id.areaButtonLabel);

            // Starts both views at the same 100 dp offset that the disabled state uses, so they
            // sit in the disabled position until the binding sets AreaButtonEnabled to true.
            var toEdge = Dimensions.DPtoPX(100);

            _areaButton.TranslationX = toEdge;
            _areaButtonLabel.TranslationX = toEdge;
        }

        protected override void BindView()
        {
            base.BindView();

            var set = CreateBindingSet();

            // The enabled flag drives the slide, and the command is kept for SelectOption to run
            // on a completed tap.
            set.Bind(this)
               .For(v => v.AreaButtonEnabled)
               .To(vm => vm.AreaButtonEnabled);

            set.Bind(this)
               .For(v => v.OnToggleAreaCommand)
               .To(vm => vm.ToggleAreaCommand);

            set.Apply();
        }

        #endregion

        #region Lifecycle

        public override void OnPause()
        {
            base.OnPause();

            // Removed on pause and added again on resume, so each resume adds one subscription
            // that the next pause removes and a paused fragment gets no touches.
            _areaButton.Touch -= OnButtonTouchEvent;
        }

        public override void OnResume()
        {
            base.OnResume();

            _areaButton.Touch += OnButtonTouchEvent;
        }

        #endregion

        #region Button Animations

        /// <summary>
        /// Down shrinks the button to 90 % as press feedback. Cancel and Outside restore it without
        /// selecting. Up restores it and selects only when the finger is still over the button.
        /// </summary>
        private void OnButtonTouchEvent(object sender, View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    AnimateScale(sender as View, 0.9f);
                    break;

                case MotionEventActions.Cancel:
                case MotionEventActions.Outside:
                    AnimateScale(sender as View, 1);
                    break;

                case MotionEventActions.Up:
                    AnimateScale(sender as View, 1);

                    if (sender is View view)
                    {
                        // GetDrawingRect gives the bounds in the view's own coordinates, and
                        // offsetting them by the screen location puts them in the same screen
                        // space as RawX and RawY. For an unscrolled 200×100 button at screen (40,
                        // 600), the rect becomes (40, 600)–(240, 700). A release at (100, 650)
                        // then selects, and one at (300, 650) only scales back.
                        var rect = new Android.Graphics.Rect();
                        var location = new int[2];
                        view.GetDrawingRect(rect);
                        view.GetLocationOnScreen(location);
                        rect.Offset(location[0], location[1]);

                        if (rect.Contains((int)e.Event.RawX, (int)e.Event.RawY))
                        {
                            // Flashes from the faded colour to teal and back, then runs the
                            // command; marking the event handled ends processing of this release.
                            FlashBackground(sender as View, ContextCompat.GetColor(Context, Resource.Color.progressBackgroundFaded), ContextCompat.GetColor(Context, Resource.Color.bravodexTeal));
                            SelectOption(sender as View);
                            e.Handled = true;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Cancelling first lets a quick press and release go straight to the new scale. Both axes
        /// change together over 200 ms, and a null view (a sender that is not a View) is ignored.
        /// </summary>
        private void AnimateScale(View view, float to)
        {
            if (view != null)
            {
                view.ClearAnimation();
                view.Animate().ScaleX(to).ScaleY(to).SetInterpolator(new AccelerateDecelerateInterpolator()).SetDuration(200).Start();
            }
        }

        /// <summary>
        /// Recolours the background from `from` to `to` in 50 ms, then back to `from` in 100 ms, so
        /// the view ends on `from`. Only a GradientDrawable background is recoloured; other
        /// backgrounds stay unchanged while the animators still run.
        /// </summary>
        private void FlashBackground(View view, int from, int to)
        {
            ValueAnimator colorAnimation = null;

            // OfArgb needs Lollipop, so older versions interpolate the same ARGB ints through
            // OfObject with an ArgbEvaluator.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                colorAnimation = ValueAnimator.OfObject(new ArgbEvaluator(), from, to);
            }
            else
            {
                colorAnimation = ValueAnimator.OfArgb(from, to);
            }
            colorAnimation.SetInterpolator(new LinearInterpolator());
            colorAnimation.SetDuration(50);

            colorAnimation.Update += (sender, e) =>
            {
                if (view?.Background is GradientDrawable background)
                {
                    background.SetColor(new Color((int)e.Animation.AnimatedValue));
                }
            };
            // The return leg is built and started only when the first leg ends, which chains the
            // two legs.
            colorAnimation.AnimationEnd += (sender, e) =>
            {
                ValueAnimator toAnimation = null;

                if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
                {
                    toAnimation = ValueAnimator.OfObject(new ArgbEvaluator(), to, from);
                }
                else
                {
                    toAnimation = ValueAnimator.OfArgb(to, from);
                }
                toAnimation.SetInterpolator(new LinearInterpolator());
                toAnimation.SetDuration(100);

                toAnimation.Update += (s, args) =>
                {
                    if (view?.Background is GradientDrawable background)
                    {
                        background.SetColor(new Color((int)args.Animation.AnimatedValue));
                    }
                };
                toAnimation.Start();
            };


            colorAnimation.Start();
        }


        #endregion

        #region Option Selection

        /// <summary>
        /// The handler is attached only to the area button, so this check passes for its taps; a
        /// null command is skipped.
        /// </summary>
        private void SelectOption(View view)
        {
            if (view == _areaButton)
                OnToggleAreaCommand?.Execute(null);
        }

        #endregion

    }
}
