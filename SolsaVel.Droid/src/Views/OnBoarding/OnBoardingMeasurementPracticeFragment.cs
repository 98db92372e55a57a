/*
 * Drives the onboarding measurement-practice screen: three view-model values (tap-video
 * visibility, practicing state and grade) are bound to fragment properties, and their setters
 * update native views directly. Video visibility and practicing together decide whether the shared
 * panel shows, while the grade picks the feedback background colour, side gradients and title
 * colour. The video and practicing setters skip views not yet found, and CreateView ends by
 * applying the stored panel state.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding.BindingContext;
using SolsaVel.Core.ViewModels;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Droid.Shared;

namespace SolsaVel.Droid.Views.OnBoarding
{
    public class OnBoardingMeasurementPracticeFragment : BaseOnBoardingFragment<OnBoardingMeasurementPracticeViewModel>
    {
        protected override int FragmentLayoutId => Resource.Layout.fragment_onboarding_measurement_practice_new;
        protected override bool FadeOutOnComplete
        {
            get
            {
                // True only when a parameter exists and says it was not launched from the help
                // menu; a null view model, a null parameter or a help-menu launch all give false,
                // because a null nullable bool compared with false is false.
                return ViewModel?.Parameter?.LaunchedFromHelpMenu == false;
            }
        }

        View _panelRoot;
        View _videoRoot;
        Controls.TutorialVideoView _videoView;
        TextView _skipText;
        FrameLayout _leftGradientView;
        FrameLayout _rightGradientView;
        FrameLayout _backgroundView;
        TextView _feedbackTitleView;

        bool _videoVisible;
        public bool VideoVisible
        {
            get => _videoVisible;
            set
            {
                // Equal values are ignored, so rebinding the same value does not reassign the
                // media name or touch visibility.
                if (value != _videoVisible)
                {
                    _videoVisible = value;
                    if (_videoView != null)
                    {
                        _videoView.MediaName = value ? "Tip1.mp4" : string.Empty;
                    }
                    if (_videoRoot != null)
                    {
                        // Gone rather than Invisible, so the hidden video area takes no layout
                        // space.
                        _videoRoot.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                    }

                    UpdatePanelVisibility();
                }
            }
        }

        bool _isPracticing;
        public bool IsPracticing
        {
            get => _isPracticing;
            set
            {
                if (value != _isPracticing)
                {
                    _isPracticing = value;
                    UpdatePanelVisibility();
                }
            }
        }

        PracticeGrade _grade = PracticeGrade.None;
        public PracticeGrade Grade
        {
            get => _grade;
            // Unlike the other two setters there is no equality check, so every set reapplies the
            // feedback styling even when the grade is unchanged.
            set
            {
                _grade = value;
                SetFeedbackUI();
            }
        }

        void UpdatePanelVisibility()
        {
            if (_panelRoot != null)
            {
                // The panel is hidden only when both flags are off; for example VideoVisible false
                // with IsPracticing true still shows it.
                _panelRoot.Visibility = IsPracticing || VideoVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _panelRoot = view.FindViewById<View>(Resource.Id.panel_root);
            _videoRoot = view.FindViewById<View>(Resource.Id.video_root);
            _videoView = view.FindViewById<Controls.TutorialVideoView>(Resource.Id.video_measurement_practice);
            _skipText = view.FindViewById<TextView>(Resource.Id.text_skip);
            _leftGradientView = view.FindViewById<FrameLayout>(Resource.Id.gradient_left);
            _rightGradientView = view.FindViewById<FrameLayout>(Resource.Id.gradient_right);
            _backgroundView = view.FindViewById<FrameLayout>(Resource.Id.background_feedback);
            _feedbackTitleView = view.FindViewById<TextView>(Resource.Id.text_feedback_title);

            if (_skipText != null)
            {
                // The bitwise OR adds the underline flag while keeping any paint flags already
                // set.
                _skipText.PaintFlags |= PaintFlags.UnderlineText;
            }

            // Applies panel state for VideoVisible or IsPracticing values set before the views
            // were found, since those setters skip null views.
            UpdatePanelVisibility();
        }

        protected override void BindView()
        {
            base.BindView();

            var bindingSet = CreateBindingSet<OnBoardingMeasurementPracticeFragment, OnBoardingMeasurementPracticeViewModel>();

            // The fragment's own properties are the targets, so each view-model change runs the
            // setters above.
            bindingSet.Bind(this).For(v => v.VideoVisible).To(vm => vm.TapVideoVisible);
            bindingSet.Bind(this).For(v => v.IsPracticing).To(vm => vm.IsPracticing);
            bindingSet.Bind(this).For(v => v.Grade).To(vm => vm.Grade);

            bindingSet.Apply();
        }

        /// <summary>
        /// Each graded case sets a background colour, the matching gradient on both sides and a
        /// title colour; None matches no case and keeps the previous colours, only hiding the views
        /// below.
        /// </summary>
        private void SetFeedbackUI()
        {
            switch (Grade)
            {
                case PracticeGrade.Bad:
                    {
                        _backgroundView.SetBackgroundColor(new Android.Graphics.Color
                            (ContextCompat.GetColor(Context, Resource.Color.medium_yellow_color)));
                        _leftGradientView.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.practice_feedback_yellow_gradient);
                        _rightGradientView.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.practice_feedback_yellow_gradient);

                        _feedbackTitleView.SetTextColor(Android.Graphics.Color.Black);
                    }
                    break;
                case PracticeGrade.Ok:
                    {
                        _backgroundView.SetBackgroundColor(new Android.Graphics.Color
                            (ContextCompat.GetColor(Context, Resource.Color.medium_blue_color)));
                        _leftGradientView.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.practice_feedback_blue_gradient);
                        _rightGradientView.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.practice_feedback_blue_gradient);

                        _feedbackTitleView.SetTextColor(Android.Graphics.Color.Black);
                    }
                    break;
                case PracticeGrade.Perfect:
                    {
                        _backgroundView.SetBackgroundColor(new Android.Graphics.Color
                            (ContextCompat.GetColor(Context, Resource.Color.medium_green_color)));
                        _leftGradientView.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.practice_feedback_green_gradient);
                        _rightGradientView.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.practice_feedback_green_gradient);

                        // Perfect is the only grade with a white title; Bad and Ok use black.
                        _feedbackTitleView.SetTextColor(Android.Graphics.Color.White);
                    }
                    break;
            }

            // Visibility is set after the switch for every grade, so moving back to None hides all
            // three feedback views.
            _backgroundView.Visibility = Grade == PracticeGrade.None ? ViewStates.Gone : ViewStates.Visible;
            _leftGradientView.Visibility = Grade == PracticeGrade.None ? ViewStates.Gone : ViewStates.Visible;
            _rightGradientView.Visibility = Grade == PracticeGrade.None ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
