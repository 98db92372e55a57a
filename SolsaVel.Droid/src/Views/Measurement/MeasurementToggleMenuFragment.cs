/*
 * Drives a modal slide-up menu of up to three options, each made of a root frame, a label and an
 * icon, and animates the change when the selected option changes. The view model is bound to the
 * option count, the current selection, the selection command and a per-option enabled flag. Until
 * the first layout pass, an incoming selection is only stored; that pass sets the starting look
 * directly. After it, every change of selection animates the old option back to normal and the new
 * one to highlighted. Touches on the roots give press feedback and run the command with the
 * option's zero-based index.
 */
using System;
using System.Windows.Input;
using Android.Animation;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using MvvmCross.Binding.BindingContext;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Droid.Presenter;
using SolsaVel.Droid.Utilities;

namespace SolsaVel.Droid.Views.Measurement
{
    [BravodexSlideUpFragmentPresentation(IsModal = true,
                                        EnterAnimation = Resource.Animation.slide_in_up,
                                        ExitAnimation = Resource.Animation.slide_out_down,
                                        PopEnterAnimation = Resource.Animation.slide_out_down,
                                        PopExitAnimation = Resource.Animation.slide_down)]
    public class MeasurementToggleMenuFragment : BaseFragment<MeasurementToggleMenuViewModel>
    {
        protected override int FragmentLayoutId =>
            Resource.Layout.fragment_measurement_toggle_menu;

        protected override bool ForcePortrait => base.ForcePortrait;

        /// <summary>
        /// Stays false until the first layout change of the fragment's view. It decides whether
        /// CurrentSelection only stores a value or animates the UI.
        /// </summary>
        private bool _initalised;

        private FrameLayout _optionOneRoot;
        private FrameLayout _optionTwoRoot;
        private FrameLayout _optionThreeRoot;

        private TextView _optionOneText;
        private TextView _optionTwoText;
        private TextView _optionThreeText;

        private ImageView _optionOneIcon;
        private ImageView _optionTwoIcon;
        private ImageView _optionThreeIcon;

        /// <summary>
        /// Zero-based index of the highlighted option: 0, 1 or 2. UpdateCurrentSelectionUI compares
        /// against it to find which option to un-highlight, so it must keep the old value until
        /// that method has finished its animations.
        /// </summary>
        private int _currentSelection;

        /// <summary>
        /// Number of options shown. It also guards SelectOption, so a hidden option can never send
        /// its index.
        /// </summary>
        private int _totalOptions;

        public ICommand OnSelectionCommand { get; set; }
        /// <summary>
        /// The setter takes one of two paths. Before the first layout pass it only stores the
        /// value, and SetCurrentSelectionUI later draws it without animation. After that pass it
        /// hands the value to UpdateCurrentSelectionUI, which animates the change and stores it.
        /// Setting the current value again does nothing.
        /// </summary>
        public int CurrentSelection
        {
            get => _currentSelection;
            set
            {
                if (_initalised)
                {
                    UpdateCurrentSelectionUI(value);
                }
                else
                {
                    _currentSelection = value;
                }
            }
        }
        /// <summary>
        /// Bound once. Roots whose index is not below the count are set to Gone. For example, a
        /// value of 2 shows options one and two and hides option three. The setter writes to the
        /// root views, so it needs CreateView to have looked them up first.
        /// </summary>
        public int TotalOptions
        {
            get => _totalOptions;
            set
            {
                _totalOptions = value;
                _optionOneRoot.Visibility = _totalOptions > 0 ? ViewStates.Visible : ViewStates.Gone;
                _optionTwoRoot.Visibility = _totalOptions > 1 ? ViewStates.Visible : ViewStates.Gone;
                _optionThreeRoot.Visibility = _totalOptions > 2 ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Each enabled flag is read only by FlashBackground, where it picks the flash colour.
        /// SelectOption does not check it, so a disabled option still runs the command when tapped.
        /// </summary>
        private bool _optionOneEnabled = true;
        public bool OptionOneEnabled
        {
            get => _optionOneEnabled;
            set => _optionOneEnabled = value;
        }

        private bool _optionTwoEnabled = true;
        public bool OptionTwoEnabled
        {
            get => _optionTwoEnabled;
            set => _optionTwoEnabled = value;
        }

        private bool _optionThreeEnabled = true;
        public bool OptionThreeEnabled
        {
            get => _optionThreeEnabled;
            set => _optionThreeEnabled = value;
        }

        /// <summary>
        /// Looks up the three sets of root, label and icon views that the rest of the class works
        /// on. It then subscribes to the view's layout change so that the first drawn state can be
        /// applied once the view has been laid out.
        /// </summary>
        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _optionOneRoot = view.FindViewById<FrameLayout>(Resource.Id.frameLayoutToggleMenuOptionOne);
            _optionTwoRoot = view.FindViewById<FrameLayout>(Resource.Id.frameLayoutToggleMenuOptionTwo);
            _optionThreeRoot = view.FindViewById<FrameLayout>(Resource.Id.frameLayoutToggleMenuOptionThree);

            _optionOneText = view.FindViewById<TextView>(Resource.Id.textViewToggleMenuOptionOneText);
            _optionTwoText = view.FindViewById<TextView>(Resource.Id.textViewToggleMenuOptionTwoText);
            _optionThreeText = view.FindViewById<TextView>(Resource.Id.textToggleMenuOptionThreeText);

            _optionOneIcon = view.FindViewById<ImageView>(Resource.Id.imageViewToggleMenuOptionOneIcon);
            _optionTwoIcon = view.FindViewById<ImageView>(Resource.Id.imageViewToggleMenuOptionTwoIcon);
            _optionThreeIcon = view.FindViewById<ImageView>(Resource.Id.imageToggleMenuOptionThreeIcon);

            view.LayoutChange += View_LayoutChange;
        }

        /// <summary>
        /// Binds the view model's values to this fragment's properties. Only TotalOptions is
        /// one-time. The selection, the command and the enabled flags follow later changes.
        /// </summary>
        protected override void BindView()
        {
            base.BindView();

            var set = this.CreateBindingSet<MeasurementToggleMenuFragment, MeasurementToggleMenuViewModel>();

            set.Bind(this).For(v => v.TotalOptions).To(vm => vm.TotalOptions).OneTime();
            set.Bind(this).For(v => v.CurrentSelection).To(vm => vm.CurrentSelection);
            set.Bind(this).For(v => v.OnSelectionCommand).To(vm => vm.SelectCommand);
            set.Bind(this).For(v => v.OptionOneEnabled).To(vm => vm.OptionOneEnabled);
            set.Bind(this).For(v => v.OptionTwoEnabled).To(vm => vm.OptionTwoEnabled);
            set.Bind(this).For(v => v.OptionThreeEnabled).To(vm => vm.OptionThreeEnabled);

            set.Apply();
        }

        /// <summary>
        /// Touch handlers are attached only while the fragment is resumed. Removing them here and
        /// adding them in OnResume keeps each root at exactly one subscription.
        /// </summary>
        public override void OnPause()
        {
            _optionOneRoot.Touch -= OnOptionTouchEvent;
            _optionTwoRoot.Touch -= OnOptionTouchEvent;
            _optionThreeRoot.Touch -= OnOptionTouchEvent;

            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();

            _optionOneRoot.Touch += OnOptionTouchEvent;
            _optionTwoRoot.Touch += OnOptionTouchEvent;
            _optionThreeRoot.Touch += OnOptionTouchEvent;
        }

        /// <summary>
        /// Runs once: it unsubscribes itself before doing any work. It then sets the initialised
        /// flag, so later selection changes are animated, and draws the stored selection without
        /// animation.
        /// </summary>
        private void View_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            View.LayoutChange -= View_LayoutChange;
            _initalised = true;
            SetCurrentSelectionUI();
        }

        private void OnOptionTouchEvent(object sender, View.TouchEventArgs e)
        {
            // Press feedback. Down shrinks the touched root to 90%. Cancel and Outside restore it
            // to full size without selecting. Up restores the size, flashes the background and
            // runs the selection. The Up event is marked handled.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    AnimateScale(sender as View, 0.9f);
                    break;

                case MotionEventActions.Up:
                    AnimateScale(sender as View, 1f);
                    FlashBackground(sender as View);
                    SelectOption(sender as View);
                    e.Handled = true;
                    break;

                case MotionEventActions.Cancel:
                case MotionEventActions.Outside:
                    AnimateScale(sender as View, 1f);
                    break;
            }
        }

        /// <summary>
        /// Invokes the selection command.
        /// </summary>
        private void SelectOption(View view)
        {
            // Select the current option
            if (view == _optionOneRoot && _totalOptions > 0)
            {
                // Each root matches at most one of these checks, so a tap executes the command at
                // most once. The command receives the option's index 0, 1 or 2, and nothing
                // happens if the command is unbound.
                OnSelectionCommand?.Execute(0);
            }
            if (view == _optionTwoRoot && _totalOptions > 1)
            {
                OnSelectionCommand?.Execute(1);
            }
            if (view == _optionThreeRoot && _totalOptions > 2)
            {
                OnSelectionCommand?.Execute(2);
            }
        }

        /// <summary>
        /// Clears any running view animation first, so quick repeated touches start from the view's
        /// current scale. Both axes then animate to the target over 100 ms with ease-in-out.
        /// </summary>
        private void AnimateScale(View view, float to)
        {
            if (view != null)
            {
                view.ClearAnimation();
                view.Animate()
                    .ScaleX(to)
                    .ScaleY(to)
                    .SetInterpolator(new AccelerateDecelerateInterpolator())
                    .SetDuration(100)
                    .Start();
            }
        }

        /// <summary>
        /// Picks the flash colour. It is purple, or colorPrimary when the touched option's enabled
        /// flag is false. The flash always starts from lightPurple.
        /// </summary>
        private void FlashBackground(View view)
        {
            int to = ContextCompat.GetColor(Context, Resource.Color.purple);
            if (view == _optionOneRoot && !OptionOneEnabled)
            {
                to = ContextCompat.GetColor(Context, Resource.Color.colorPrimary);
            }
            if (view == _optionTwoRoot && !OptionTwoEnabled)
            {
                to = ContextCompat.GetColor(Context, Resource.Color.colorPrimary);
            }
            if (view == _optionThreeRoot && !OptionThreeEnabled)
            {
                to = ContextCompat.GetColor(Context, Resource.Color.colorPrimary);
            }
            FlashBackground(view, ContextCompat.GetColor(Context, Resource.Color.lightPurple), to);
        }

        /// <summary>
        /// Two-stage colour pulse on the root's GradientDrawable background: from to to over 100
        /// ms, then back from to to from over 200 ms. The second animator is built and started in
        /// the end handler of the first. Backgrounds that are not GradientDrawable are left
        /// unchanged.
        /// </summary>
        private void FlashBackground(View view, int from, int to)
        {
            ValueAnimator animator = null;
            // ValueAnimator.OfArgb only exists from API 21. Older versions interpolate the same
            // packed ARGB ints through OfObject with an ArgbEvaluator.
            if ((int)Build.VERSION.SdkInt < 21)
            {
                animator = ValueAnimator.OfObject(new ArgbEvaluator(), from, to);
            }
            else
            {
                animator = ValueAnimator.OfArgb(from, to);
            }
            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(100);
            animator.Update += (sender, e) =>
            {
                if (view?.Background is GradientDrawable background)
                {
                    // The animated value is a packed ARGB int, so it is cast back and wrapped in a
                    // Color for SetColor.
                    background.SetColor(new Color((int)e.Animation.AnimatedValue));
                }
            };
            animator.AnimationEnd += (sender, e) =>
            {
                ValueAnimator backAnimator = null;
                if ((int)Build.VERSION.SdkInt < 21)
                {
                    backAnimator = ValueAnimator.OfObject(new ArgbEvaluator(), to, from);
                }
                else
                {
                    backAnimator = ValueAnimator.OfArgb(to, from);
                }
                backAnimator.SetInterpolator(new LinearInterpolator());
                backAnimator.SetDuration(200);
                backAnimator.Update += (object h, ValueAnimator.AnimatorUpdateEventArgs i) =>
                {
                    if (view?.Background is GradientDrawable background)
                    {
                        background.SetColor(new Color((int)i.Animation.AnimatedValue));
                    }
                };
                backAnimator.Start();
            };
            animator.Start();
        }

        /// <summary>
        /// Moves the highlight from the option at _currentSelection to the one at selection. All
        /// parallel animations run over 250 ms: border width, label colour, icon background colour,
        /// icon alpha and root elevation. Each one runs in reverse on the old and new option.
        /// </summary>
        private void UpdateCurrentSelectionUI(int selection)
        {
            if (_currentSelection != selection)
            {
                // Starting values cover indices outside 0 to 2, which skip the matching switch
                // case. An unknown old index falls back to option one and an unknown new index to
                // option two.
                var current = _optionOneRoot;
                var newSelection = _optionTwoRoot;
                var currentText = _optionOneText;
                var newText = _optionTwoText;
                var currentIcon = _optionOneIcon;
                var newIcon = _optionTwoIcon;
                // Worked example: going from 0 to 2 un-highlights the option one views and
                // highlights the option three views. Option two is left as it is.
                switch (_currentSelection)
                {
                    case 0:
                        current = _optionOneRoot;
                        currentText = _optionOneText;
                        currentIcon = _optionOneIcon;
                        break;

                    case 1:
                        current = _optionTwoRoot;
                        currentText = _optionTwoText;
                        currentIcon = _optionTwoIcon;
                        break;

                    case 2:
                        current = _optionThreeRoot;
                        currentText = _optionThreeText;
                        currentIcon = _optionThreeIcon;
                        break;
                }

                switch (selection)
                {
                    case 0:
                        newSelection = _optionOneRoot;
                        newText = _optionOneText;
                        newIcon = _optionOneIcon;
                        break;

                    case 1:
                        newSelection = _optionTwoRoot;
                        newText = _optionTwoText;
                        newIcon = _optionTwoIcon;
                        break;

                    case 2:
                        newSelection = _optionThreeRoot;
                        newText = _optionThreeText;
                        newIcon = _optionThreeIcon;
                        break;
                }

                var lightPurple = new Color(ContextCompat.GetColor(Context, Resource.Color.black));
                var purple = new Color(ContextCompat.GetColor(Context, Resource.Color.black));
                purple.A = 0x80;

                // Stroke widths in pixels. The animated width is cut down to an int on each frame.
                // At a density of 2, for example, the width runs from 8 px down to 2 px on the old
                // option and from 2 px up to 8 px on the new one.
                var normalStroke = Dimensions.DPtoPX(1);
                var largerStroke = Dimensions.DPtoPX(4);

                AnimateBorder(current, largerStroke, normalStroke, purple);
                AnimateBorder(newSelection, normalStroke, largerStroke, lightPurple);

                var white = new Color(ContextCompat.GetColor(Context, Resource.Color.white));
                var grey = new Color(ContextCompat.GetColor(Context, Resource.Color.timberGrey));

                AnimateTextColor(currentText, white.ToArgb(), grey.ToArgb());
                AnimateTextColor(newText, grey.ToArgb(), white.ToArgb());

                // Alpha bytes on the 0 to 255 scale: 0xAA, which is 170, for the selected icon
                // background and 0x55, which is 85, for the others.
                var darkPurple = new Color(ContextCompat.GetColor(Context, Resource.Color.purple));
                var iconbackgroundDark = new Color(ContextCompat.GetColor(Context, Resource.Color.black));

                darkPurple.A = 0xAA;
                iconbackgroundDark.A = 0x55;

                AnimateIconBackgroundColor(currentIcon, darkPurple.ToArgb(), iconbackgroundDark.ToArgb());
                AnimateIconBackgroundColor(newIcon, iconbackgroundDark.ToArgb(), darkPurple.ToArgb());

                AnimateIconAlpha(currentIcon, 1f, 0.5f);
                AnimateIconAlpha(newIcon, 0.5f, 1f);

                var normalElevation = Dimensions.DPtoPX(2);
                var largeElevation = Dimensions.DPtoPX(12);

                AnimateElevation(current, largeElevation, normalElevation);
                AnimateElevation(newSelection, normalElevation, largeElevation);

                // Stored only after the animations have started. The switches above had to read
                // the old value first.
                _currentSelection = selection;
            }
        }

        /// <summary>
        /// Animates elevation linearly between two pixel values over 250 ms through ViewCompat, so
        /// the call is made the same way on every API level.
        /// </summary>
        private void AnimateElevation(View root, float from, float to)
        {
            var animator = ValueAnimator.OfFloat(from, to);
            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(250);
            animator.Update += (sender, e) =>
            {
                if (root != null)
                {
                    ViewCompat.SetElevation(root, (float)e.Animation.AnimatedValue);
                }
            };
            animator.Start();
        }

        /// <summary>
        /// Animates only the stroke width of a GradientDrawable background; the colour stays fixed
        /// for the whole run. A null root, or a background of any other type, makes every frame do
        /// nothing.
        /// </summary>
        private void AnimateBorder(View root, float from, float to, Color color)
        {
            var animator = ValueAnimator.OfFloat(from, to);
            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(250);
            animator.Update += (sender, e) =>
            {
                if (root?.Background is GradientDrawable background)
                {
                    background.SetStroke((int)e.Animation.AnimatedValue, color);
                }
            };
            animator.Start();
        }

        /// <summary>
        /// Interpolates the label's text colour as ARGB. It uses the same split by API level as
        /// FlashBackground.
        /// </summary>
        private void AnimateTextColor(TextView view, int from, int to)
        {
            ValueAnimator animator = null;
            if ((int)Build.VERSION.SdkInt < 21)
            {
                animator = ValueAnimator.OfObject(new ArgbEvaluator(), from, to);
            }
            else
            {
                animator = ValueAnimator.OfArgb(from, to);
            }
            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(250);
            animator.Update += (sender, e) =>
            {
                if (view != null)
                {
                    view.SetTextColor(new Color((int)e.Animation.AnimatedValue));
                }
            };
            animator.Start();
        }

        /// <summary>
        /// Fades the whole icon view between two alpha values. It does not use a drawable, so it
        /// works for any ImageView.
        /// </summary>
        private void AnimateIconAlpha(ImageView view, float from, float to)
        {
            var animator = ValueAnimator.OfFloat(from, to);
            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(250);
            animator.Update += (sender, e) =>
            {
                if (view != null)
                {
                    view.Alpha = (float)e.Animation.AnimatedValue;
                }
            };
            animator.Start();
        }

        /// <summary>
        /// Same ARGB animation as AnimateTextColor, applied to the icon's GradientDrawable
        /// background fill.
        /// </summary>
        private void AnimateIconBackgroundColor(ImageView view, int from, int to)
        {
            ValueAnimator animator = null;
            if ((int)Build.VERSION.SdkInt < 21)
            {
                animator = ValueAnimator.OfObject(new ArgbEvaluator(), from, to);
            }
            else
            {
                animator = ValueAnimator.OfArgb(from, to);
            }
            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(250);
            animator.Update += (sender, e) =>
            {
                if (view?.Background is GradientDrawable background)
                {
                    background.SetColor(new Color((int)e.Animation.AnimatedValue));
                }
            };
            animator.Start();
        }

        /// <summary>
        /// Sets the starting look directly, without animation, from CurrentSelection. The selected
        /// option gets 12 dp elevation, white text, the 0xAA purple icon fill and full icon alpha.
        /// The others get 2 dp, the grey colour, the 0x55 fill and half alpha. These are the same
        /// end values UpdateCurrentSelectionUI animates towards, so later changes start from a
        /// matching state.
        /// </summary>
        private void SetCurrentSelectionUI()
        {
            var normalElevation = Dimensions.DPtoPX(2);
            var largeElevation = Dimensions.DPtoPX(12);

            var white = new Color(ContextCompat.GetColor(Context, Resource.Color.white));
            var grey = new Color(ContextCompat.GetColor(Context, Resource.Color.timberGrey));

            var darkPurple = new Color(ContextCompat.GetColor(Context, Resource.Color.purple));
            var iconbackgroundDark = new Color(ContextCompat.GetColor(Context, Resource.Color.black));

            darkPurple.A = 0xAA;
            iconbackgroundDark.A = 0x55;

            ViewCompat.SetElevation(_optionOneRoot, CurrentSelection == 0 ? largeElevation : normalElevation);
            ViewCompat.SetElevation(_optionTwoRoot, CurrentSelection == 1 ? largeElevation : normalElevation);
            ViewCompat.SetElevation(_optionThreeRoot, CurrentSelection == 2 ? largeElevation : normalElevation);

            _optionOneText.SetTextColor(CurrentSelection == 0 ? white : grey);
            _optionTwoText.SetTextColor(CurrentSelection == 1 ? white : grey);
            _optionThreeText.SetTextColor(CurrentSelection == 2 ? white : grey);

            if (_optionOneIcon.Background is GradientDrawable backgroundOne)
            {
                backgroundOne.SetColor(CurrentSelection == 0 ? darkPurple : iconbackgroundDark);
            }

            if (_optionTwoIcon.Background is GradientDrawable backgroundTwo)
            {
                backgroundTwo.SetColor(CurrentSelection == 1 ? darkPurple : iconbackgroundDark);
            }

            if (_optionThreeIcon.Background is GradientDrawable backgroundThree)
            {
                backgroundThree.SetColor(CurrentSelection == 2 ? darkPurple : iconbackgroundDark);
            }

            _optionOneIcon.Alpha = CurrentSelection == 0 ? 1.0f : 0.5f;
            _optionTwoIcon.Alpha = CurrentSelection == 1 ? 1.0f : 0.5f;
            _optionThreeIcon.Alpha = CurrentSelection == 2 ? 1.0f : 0.5f;

            var lightPurple = new Color(ContextCompat.GetColor(Context, Resource.Color.black));
            var purple = new Color(ContextCompat.GetColor(Context, Resource.Color.black));
            purple.A = 0x80;

            var normalStroke = Dimensions.DPtoPX(1);
            var largerStroke = Dimensions.DPtoPX(4);

            // Every border is first set to the 1 dp width. Only the selected one is then animated
            // up to 4 dp below, so it ends at the same width UpdateCurrentSelectionUI expects for
            // the old option.
            if (_optionOneRoot.Background is GradientDrawable borderOne)
            {
                borderOne.SetStroke((int)normalStroke, purple);
            }

            if (_optionTwoRoot.Background is GradientDrawable borderTwo)
            {
                borderTwo.SetStroke((int)normalStroke, purple);
            }

            if (_optionThreeRoot.Background is GradientDrawable borderThree)
            {
                borderThree.SetStroke((int)normalStroke, purple);
            }

            // If CurrentSelection is not 0, 1 or 2, selected stays null. The border animation then
            // runs without touching any view, and every option keeps the 1 dp border.
            View selected = null;
            switch (CurrentSelection)
            {
                case 0:
                    selected = _optionOneRoot;
                    break;

                case 1:
                    selected = _optionTwoRoot;
                    break;

                case 2:
                    selected = _optionThreeRoot;
                    break;
            }

            AnimateBorder(selected, normalStroke, largerStroke, lightPurple);
        }
    }
}
