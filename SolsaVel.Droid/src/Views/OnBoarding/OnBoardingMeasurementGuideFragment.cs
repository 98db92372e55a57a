/*
 * Runs the measurement guide onboarding step, which shows three demo timer bars and switches
 * between two constraint layouts. Bindings supply four things. The durations are copied to each
 * bar, and the in-progress flag turns each bar's demo mode on or off and resets the bars when it
 * goes false. A content flag animates between the with-content and no-content constraints, and a
 * visibility flag shows or hides the three labels. While the fragment is resumed, it listens for
 * each bar's demo-complete event and fades that bar's label in. Setters null-check the views, so
 * they can run before CreateView has found them.
 */
using Android.Animation;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Transitions;
using Color = Android.Graphics.Color;
using MvvmCross.Binding.BindingContext;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Droid.Controls;
using SolsaVel.Droid.Utilities;
using System;
using Android.Views.Animations;
using Android.Widget;
using ProgressBar = SolsaVel.Droid.Controls.ProgressBar;

namespace SolsaVel.Droid.Views.OnBoarding
{
    public class OnBoardingMeasurementGuideFragment : BaseOnBoardingFragment<OnBoardingMeasurementGuideViewModel>
    {
        #region Child Views
        /// <summary>
        /// Root whose constraints are swapped. The two sets are cloned from the full layout and
        /// from the no-content layout.
        /// </summary>
        private ConstraintLayout _root;
        private ConstraintSet _contentVisibleSet;
        private ConstraintSet _contentGoneSet;

        private ProgressBar _greenBar;
        private ProgressBar _yellowBar;
        private ProgressBar _redBar;

        private TextView _greenBarText;
        private TextView _yellowBarText;
        private TextView _redBarText;

        #endregion

        #region Backing Fields

        private MeasurementTimerDurations _timerDurations;
        private bool _timerInProgress;
        private bool _hasContent;
        private bool _timersVisible;

        #endregion

        #region Overrides
        protected override int FragmentLayoutId => Resource.Layout.fragment_onboarding_measurementguide;
        /// <summary>
        /// A null ViewModel or Parameter makes the comparison false, so fading out needs a
        /// parameter whose LaunchedFromHelpMenu is false.
        /// </summary>
        protected override bool FadeOutOnComplete => ViewModel?.Parameter?.LaunchedFromHelpMenu == false;

        #endregion
        #region Properties

        public MeasurementTimerDurations TimerDurations
        {
            get => _timerDurations;
            // Kept even before the bars exist, because SetTimersToStartState reads the durations
            // from here; each bar found so far gets the same object.
            set
            {
                _timerDurations = value;

                if (_greenBar != null)
                {
                    _greenBar.TimerDurations = value;
                }

                if (_yellowBar != null)
                {
                    _yellowBar.TimerDurations = value;
                }

                if (_redBar != null)
                {
                    _redBar.TimerDurations = value;
                }
            }
        }

        public bool TimerInProgress
        {
            get => _timerInProgress;
            set
            {
                // Going false resets the bars to their start values before demo mode is switched
                // off. Going true only turns demo mode on for each bar.
                _timerInProgress = value;

                if (!value)
                {
                    SetTimersToStartState();
                }

                if (_greenBar != null)
                {
                    _greenBar.TimerInDemoMode = value;
                }

                if (_yellowBar != null)
                {
                    _yellowBar.TimerInDemoMode = value;
                }

                if (_redBar != null)
                {
                    _redBar.TimerInDemoMode = value;
                }
            }
        }

        public bool HasContent
        {
            get => _hasContent;
            set
            {
                // Acts only on a change, so an initial false matches the no-content set that
                // CreateView already applied and starts no transition. On a change, ChangeBounds
                // moves the affected views to the chosen set over 350 ms with deceleration.
                if (value != _hasContent)
                {
                    _hasContent = value;

                    var set = value ? _contentVisibleSet : _contentGoneSet;

                    if (set != null)
                    {
                        var transition = new ChangeBounds();
                        transition.SetInterpolator(new DecelerateInterpolator());
                        transition.SetDuration(350);
                        TransitionManager.BeginDelayedTransition(_root, transition);
                        set.ApplyTo(_root);
                    }
                }
            }
        }

        public bool TimersVisible
        {
            get => _timersVisible;
            set
            {
                // Gone rather than Invisible, so hidden labels take no space. Only visibility
                // changes here, not the alpha that the reset and the completion handler set.
                _timersVisible = value;

                if (_greenBarText != null)
                {
                    _greenBarText.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                }

                if (_yellowBarText != null)
                {
                    _yellowBarText.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                }

                if (_redBarText != null)
                {
                    _redBarText.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }
        #endregion

        #region Private Methods
        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _root = view.FindViewById<ConstraintLayout>(Resource.Id.root);
            _contentVisibleSet = new ConstraintSet();
            _contentGoneSet = new ConstraintSet();
            // Both sets are read from layout resources. The no-content set is applied at once, so
            // the screen starts in the arrangement that matches _hasContent's default of false.
            _contentVisibleSet.Clone(Context, Resource.Layout.fragment_onboarding_measurementguide);
            _contentGoneSet.Clone(Context, Resource.Layout.fragment_onboarding_measurementguide_nocontent);
            _contentGoneSet.ApplyTo(_root);

            _greenBar = view.FindViewById<ProgressBar>(Resource.Id.progressbar_green);
            _yellowBar = view.FindViewById<ProgressBar>(Resource.Id.progressbar_yellow);
            _redBar = view.FindViewById<ProgressBar>(Resource.Id.progressbar_red);

            _greenBarText = view.FindViewById<TextView>(Resource.Id.progressbar_green_text);
            _yellowBarText = view.FindViewById<TextView>(Resource.Id.progressbar_yellow_text);
            _redBarText = view.FindViewById<TextView>(Resource.Id.progressbar_red_text);
        }

        protected override void BindView()
        {
            base.BindView();
            var set = CreateBindingSet();

            set.Bind(this)
                .For(v => v.HasContent)
                .To(vm => vm.ExtraContent);

            set.Bind(this)
                .For(v => v.TimersVisible)
                .To(vm => vm.TimersVisible);

            set.Bind(this)
               .For(v => v.TimerDurations)
               .To(vm => vm.TimerDurations);

            set.Bind(this)
               .For(v => v.TimerInProgress)
               .To(vm => vm.TimerInProgress);
            set.Apply();
        }

        /// <summary>
        /// Does nothing until durations have arrived. It hides the three labels by alpha only, then
        /// gives each bar a remaining time built from the durations. Green gets 90 % of its own
        /// duration, yellow gets all of green plus 66 % of yellow, and red gets all of green and
        /// yellow plus 66 % of red. With green 10, yellow 5 and red 5, the bars get 9, 13.3 and
        /// 18.3.
        /// </summary>
        private void SetTimersToStartState()
        {
            if (TimerDurations == null)
                return;

            if (_greenBarText != null)
            {
                _greenBarText.Alpha = 0;
            }
            if (_yellowBarText != null)
            {
                _yellowBarText.Alpha = 0;
            }
            if (_redBarText != null)
            {
                _redBarText.Alpha = 0;
            }

            if (_greenBar != null)
            {
                _greenBar.TimerRemaining = TimerDurations.GreenDuration * 0.9f;
            }

            if (_yellowBar != null)
            {
                _yellowBar.TimerRemaining = TimerDurations.GreenDuration + TimerDurations.YellowDuration * 0.66f;
            }

            if (_redBar != null)
            {
                _redBar.TimerRemaining = TimerDurations.GreenDuration + TimerDurations.YellowDuration + TimerDurations.RedDuration * 0.66f;
            }
        }
        #endregion

        #region Lifecycle
        public override void OnPause()
        {
            base.OnPause();

            // Removed on pause and added again on resume, so each bar has one handler only while
            // the fragment is resumed.
            if (_greenBar != null)
            {
                _greenBar.OnDemoComplete -= OnTimerComplete;
            }

            if (_yellowBar != null)
            {
                _yellowBar.OnDemoComplete -= OnTimerComplete;
            }

            if (_redBar != null)
            {
                _redBar.OnDemoComplete -= OnTimerComplete;
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            if (_greenBar != null)
            {
                _greenBar.OnDemoComplete += OnTimerComplete;
            }

            if (_yellowBar != null)
            {
                _yellowBar.OnDemoComplete += OnTimerComplete;
            }

            if (_redBar != null)
            {
                _redBar.OnDemoComplete += OnTimerComplete;
            }
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Fades in only the label of the bar that finished: it becomes visible and its alpha rises
        /// to 1 over 350 ms. A view property animation starts on its own without Start. The label
        /// is shown here whatever TimersVisible currently holds.
        /// </summary>
        private void OnTimerComplete(object sender, EventArgs args)
        {
            if (sender == _greenBar)
            {
                _greenBarText.Visibility = ViewStates.Visible;
                _greenBarText.Animate().Alpha(1).SetDuration(350);
            }

            if (sender == _yellowBar)
            {
                _yellowBarText.Visibility = ViewStates.Visible;
                _yellowBarText.Animate().Alpha(1).SetDuration(350);
            }

            if (sender == _redBar)
            {
                _redBarText.Visibility = ViewStates.Visible;
                _redBarText.Animate().Alpha(1).SetDuration(350);
            }
        }

        #endregion
    }
}
