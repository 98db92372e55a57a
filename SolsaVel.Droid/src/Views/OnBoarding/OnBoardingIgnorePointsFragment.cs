/*
 * Runs the onboarding step for a single ignore-point button. Bindings supply three things:
 * IntroComplete, the view model's SelectedPoint and the toggle command. IntroComplete slides the
 * button and its label into view or snaps them back to a 100 dp offset, and SelectedPoint picks
 * the flash colour. While the fragment is resumed, a press shrinks the button and a release scales
 * it back. A release still over the button also flashes its background and runs the command, and
 * the result returns through the bindings.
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
using System;
using System.Windows.Input;
using Color = Android.Graphics.Color;

namespace SolsaVel.Droid.Views.OnBoarding
{
    public class OnBoardingIgnorePointsFragment : BaseOnBoardingFragment<OnBoardingIgnorePointViewModel>
    {
        #region Child Views

        private ImageView _ignorePointButton;
        private TextView _ignorePointButtonLabel;

        #endregion

        #region Backing Fields

        private bool _introComplete;

        #endregion

        #region Overrides

        protected override int FragmentLayoutId => Resource.Layout.fragment_onboarding_ignore_points;

        #endregion

        #region Properties

        public ICommand OnToggleIgnorePointCommand { get; set; }

        /// <summary>
        /// This is read only at release time to choose the flash colour, before the toggle command
        /// runs, so the colour reflects the value from before the toggle.
        /// </summary>
        public int SelectedPoint { get; set; }


        public bool IntroComplete
        {
            get => _introComplete;
            // False snaps both views to 100 dp along X with no animation, and true slides them to
            // 0 over 350 ms. CreateView sets no starting offset here, so the views keep the
            // layout's translation until the binding first sets this. The views are used without
            // null checks, so this must only be set after CreateView.
            set
            {
                _introComplete = value;
                _ignorePointButton.ClearAnimation();
                _ignorePointButtonLabel.ClearAnimation();

                if (!value)
                {
                    _ignorePointButton.TranslationX = Dimensions.DPtoPX(100);
                    _ignorePointButtonLabel.TranslationX = Dimensions.DPtoPX(100);
                }
                else
                {
                    _ignorePointButton.Animate().TranslationX(0).SetDuration(350).Start();
                    _ignorePointButtonLabel.Animate().TranslationX(0).SetDuration(350).Start();
                }
            }
        }

        #endregion

        #region Private Methods

        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _ignorePointButton = view.FindViewById<ImageView>(Resource.Id.ignorePointButton);
            _ignorePointButtonLabel = view.FindViewById<TextView>(Resource.Id.ignorePointButtonLabel);
        }

        protected override void BindView()
        {
            base.BindView();

            var set = CreateBindingSet();

            // Three bindings: the intro flag moves the button, the selected point picks the flash
            // colour, and the command is kept for SelectOption.
            set.Bind(this)
               .For(v => v.IntroComplete)
               .To(vm => vm.IntroComplete);

            set.Bind(this)
               .For(v => v.SelectedPoint)
               .To(vm => vm.SelectedPoint);

            set.Bind(this)
               .For(v => v.OnToggleIgnorePointCommand)
               .To(vm => vm.ToggleIgnorePointCommand);

            set.Apply();
        }

        #endregion

        #region Lifecycle

        public override void OnPause()
        {
            base.OnPause();

            // Removed on pause and added again on resume, so each resume adds one subscription
            // that the next pause removes.
            _ignorePointButton.Touch -= OnButtonTouchEvent;
        }

        public override void OnResume()
        {
            base.OnResume();

            _ignorePointButton.Touch += OnButtonTouchEvent;
        }

        #endregion

        #region Button Animations

        /// <summary>
        /// Down shrinks the button to 90 %. Cancel and Outside restore it without selecting. Up
        /// restores it and selects only when the release lands over the button.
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
                        // Moves the view's local drawing rect into screen coordinates to compare
                        // it with RawX and RawY. A 200×100 button at screen (40, 600) covers (40,
                        // 600)–(240, 700), so a release at (100, 650) selects and one at (300,
                        // 650) does not.
                        var rect = new Android.Graphics.Rect();
                        var location = new int[2];
                        view.GetDrawingRect(rect);
                        view.GetLocationOnScreen(location);
                        rect.Offset(location[0], location[1]);

                        if (rect.Contains((int)e.Event.RawX, (int)e.Event.RawY))
                        {
                            // Teal when SelectedPoint is above zero, yellow for zero or any
                            // negative value: 2 gives teal and 0 gives yellow. Either way the
                            // flash starts and ends on the faded colour.
                            var toColor = SelectedPoint > 0 ? ContextCompat.GetColor(Context, Resource.Color.bravodexTeal) : ContextCompat.GetColor(Context, Resource.Color.bravodexYellow);
                            FlashBackground(sender as View, ContextCompat.GetColor(Context, Resource.Color.progressBackgroundFaded), toColor);
                            SelectOption(sender as View);
                            e.Handled = true;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Cancelling first lets a quick press and release go straight to the new scale. Both axes
        /// change over 200 ms, and a null view is ignored.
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
        /// Goes from `from` to `to` in 50 ms, then back in 100 ms, so the view ends on `from`. Only
        /// a GradientDrawable background changes colour.
        /// </summary>
        private void FlashBackground(View view, int from, int to)
        {
            ValueAnimator colorAnimation = null;

            // OfArgb needs Lollipop, so older versions get the same ARGB interpolation through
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
            // The return leg is created and started only once the first leg ends.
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
        /// Only the ignore-point button carries the handler, so its taps pass this check; a null
        /// command is skipped.
        /// </summary>
        private void SelectOption(View view)
        {
            if (view == _ignorePointButton)
                OnToggleIgnorePointCommand?.Execute(null);
        }

        #endregion
    }
}
