/*
 * A composite Android input view that inflates a layout holding a title, a bordered background, an
 * EditText, an optional prefix icon and an optional password reveal button, and pushes each public
 * property into those child views. The constructor builds everything and applies XML attributes,
 * but the text, focus, editor-action and reveal-click handlers are only hooked while the view is
 * attached to a window. On focus loss it runs an optional validator and animates border, text and
 * button tint towards normal or error colours. The colour each animation starts from is the last
 * target reached, since the shared current-colour fields change only when an animation ends.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Platforms.Android.Binding.Views;
using Plugin.CurrentActivity;

namespace SolsaVel.Droid.Controls
{

    /// <summary>
    /// Registers the Java-side class name so the control can be named directly in layout XML and
    /// created by the layout inflater.
    /// </summary>
    [Register("SolsaVel.Droid.Controls.InputControl")]
    public class InputControl : MvxFrameControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Length of every colour animation in milliseconds, passed to ValueAnimator.SetDuration.
        /// </summary>
        private const int AnimationDuration = 300;
        /// <summary>
        /// Stroke widths for the resting and focused/error borders, passed through DPtoPXRounded
        /// before being applied to the background stroke.
        /// </summary>
        private const int BorderWidthThin = 1;
        private const int BorderWidthThick = 3;

        /// <summary>
        /// Loaded from colour resources in Initialise, except PrimaryTextColor, which is fixed to
        /// black.
        /// </summary>
        private Color UnfocussedBorderColor;
        private Color FocussedBorderColor;
        private Color ErrorColor;
        private Color PrimaryTextColor;

        private View _root;
        private Space _titleTextViewSpacer;
        private TextView _titleTextView;
        private ImageView _background;
        private EditText _inputEditText;
        private ImageButton _revealButton;
        private Space _revealButtonSpacer;
        private ImageButton _prefixImage;
        private Space _prefixImageSpacer;

        /// <summary>
        /// Start colours for the next animation of each kind; each is overwritten only in its
        /// animator's AnimationEnd handler.
        /// </summary>
        private Color _currentBorderColor;
        private Color _currentTextColor;
        private Color _currentTintColor;

        private bool _isPassword;
        private bool _hideTitle;
        private string _title;
        private string _placeholder;

        /// <summary>
        /// Setting this toggles the reveal button, then reapplies the input type and the
        /// transformation method, so it affects both properties below.
        /// </summary>
        public bool IsPassword
        {
            get => _isPassword;
            set
            {
                _isPassword = value;
                UpdateIsPassword();
            }
        }

        public bool HideTitle
        {
            get => _hideTitle;
            set
            {
                _hideTitle = value;
                UpdateTitleVisibility();
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                UpdateTitle();
            }
        }

        public string Placeholder
        {
            get => _placeholder;
            set
            {
                _placeholder = value;
                UpdatePlaceholder();
            }
        }

        /// <summary>
        /// The stored value is ignored while IsPassword is true, because UpdateInputType then
        /// forces a text-password type.
        /// </summary>
        public InputTypes InputType
        {
            get => _inputType;
            set
            {
                _inputType = value;
                UpdateInputType();
            }
        }

        public ImeAction ImeType
        {
            get => _imeType;
            set
            {
                _imeType = value;
                UpdateImeType();
            }
        }

        public Drawable PrefixDrawable
        {
            get => _prefixDrawable;
            set
            {
                _prefixDrawable = value;
                UpdatePrefixDrawable();
            }
        }

        /// <summary>
        /// Reads and writes the EditText directly; a write fires TextChanged, which raises
        /// PropertyChanged for InputText while attached.
        /// </summary>
        public string InputText
        {
            get => _inputEditText.Text;
            set => _inputEditText.Text = value;
        }

        /// <summary>
        /// Only the EditText follows this value; the reveal and prefix buttons keep their own
        /// enabled state.
        /// </summary>
        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                UpdateEnabledState();
            }
        }

        /// <summary>
        /// When true, SetToErrorState applies error styling even while the field has focus.
        /// </summary>
        public bool IgnoreFocusForError { get; set; } = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<bool> FocusChanged;

        public ICommand DoneCommand { get; set; }

        /// <summary>
        /// Returns true for valid input; it is only consulted on focus loss and only when the field
        /// holds text.
        /// </summary>
        public Func<bool> ValidateInputCommand { get; set; }

        /// <summary>
        /// The (Context, IAttributeSet) constructor is the one the layout inflater calls for
        /// XML-declared views.
        /// </summary>
        public InputControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialise(attrs);
        }

        #region Lifecycle

        /// <summary>
        /// Subscribing here and unsubscribing in OnDetachedFromWindow keeps exactly one
        /// subscription per attach, so a view detached and reattached does not run handlers twice.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            _inputEditText.TextChanged += InputTextChanged;
            _inputEditText.FocusChange += InputTextFocusChange;
            _inputEditText.EditorAction += InputTextEditorAction;
            _revealButton.Click += TogglePasswordReveal;
        }

        protected override void OnDetachedFromWindow()
        {
            _inputEditText.TextChanged -= InputTextChanged;
            _inputEditText.FocusChange -= InputTextFocusChange;
            _inputEditText.EditorAction -= InputTextEditorAction;
            _revealButton.Click -= TogglePasswordReveal;
            base.OnDetachedFromWindow();
        }

        #endregion

        #region Keyboard Management

        /// <summary>
        /// Focus is requested even when no current activity is available; in that case the soft
        /// keyboard is simply not shown.
        /// </summary>
        public void ShowKeyboard()
        {
            _inputEditText.RequestFocus();

            if (CrossCurrentActivity.Current?.Activity?.GetSystemService(Context.InputMethodService) is InputMethodManager imm)
            {
                imm.ShowSoftInput(_inputEditText, ShowFlags.Forced);
            }
        }

        /// <summary>
        /// Clears the inner EditText as well, because it can keep focus after the frame itself
        /// clears.
        /// </summary>
        public override void ClearFocus()
        {
            base.ClearFocus();
            _inputEditText.ClearFocus();
        }

        /// <summary>
        /// ClearFocus runs first, which fires the EditText focus handler and so validates and
        /// restyles the field before the keyboard is hidden.
        /// </summary>
        public void DismissKeyboard()
        {
            ClearFocus();

            if (CrossCurrentActivity.Current?.Activity?.GetSystemService(Context.InputMethodService) is InputMethodManager imm)
            {
                imm.HideSoftInputFromWindow(_inputEditText.WindowToken, HideSoftInputFlags.None);
            }
        }

        #endregion

        #region Error State

        /// <summary>
        /// Does nothing on a focused field unless IgnoreFocusForError is set, so typing keeps the
        /// focused styling; Hovered on both buttons marks them as in error.
        /// </summary>
        public void SetToErrorState()
        {
            if (IgnoreFocusForError || !_inputEditText.HasFocus)
            {
                _prefixImage.Hovered = true;
                _revealButton.Hovered = true;
                AnimateBorder(ErrorColor, BorderWidthThick);
                AnimateTextColor(ErrorColor);
                AnimateTintColor(ErrorColor);
            }
        }

        /// <summary>
        /// Replays the focus handler with the current focus state, so an unfocused field is
        /// revalidated and may stay red if ValidateInputCommand still returns false; FocusChanged
        /// is raised here even though focus did not change.
        /// </summary>
        public void ClearErrorState()
        {
            if (_inputEditText.HasFocus)
            {
                InputTextFocusChange(this, new View.FocusChangeEventArgs(true));
            }
            else
            {
                InputTextFocusChange(this, new View.FocusChangeEventArgs(false));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces the EditText's whole filter array rather than adding to it.
        /// </summary>
        public void SetFilters(IInputFilter[] filters)
        {
            _inputEditText.SetFilters(filters);
        }

        #endregion

        #region Intialisation

        /// <summary>
        /// The prefix button starts disabled and is enabled only while the EditText has focus; the
        /// current colours start at the unfocused look so the first animation begins from it.
        /// </summary>
        private void Initialise(IAttributeSet attrs)
        {

            _root = Inflate(Context, Resource.Layout.view_input_control, this);
            _background = _root.FindViewById<ImageView>(Resource.Id.inputBackground);
            _titleTextViewSpacer = _root.FindViewById<Space>(Resource.Id.titleTextViewSpacer);
            _titleTextView = _root.FindViewById<TextView>(Resource.Id.titleTextView);
            _inputEditText = _root.FindViewById<EditText>(Resource.Id.inputEditText);
            _revealButton = _root.FindViewById<ImageButton>(Resource.Id.revealButton);
            _revealButtonSpacer = _root.FindViewById<Space>(Resource.Id.revealButtonSpacer);
            _prefixImage = _root.FindViewById<ImageButton>(Resource.Id.prefixImage);
            _prefixImageSpacer = _root.FindViewById<Space>(Resource.Id.prefixImageSpacer);

            UnfocussedBorderColor = new Color(ContextCompat.GetColor(Context, Resource.Color.inputUnfocussedBorder));
            FocussedBorderColor = new Color(ContextCompat.GetColor(Context, Resource.Color.inputFocussedBorder));
            ErrorColor = new Color(ContextCompat.GetColor(Context, Resource.Color.inputError));
            PrimaryTextColor = Color.Black;

            _currentBorderColor = UnfocussedBorderColor;
            _currentTextColor = PrimaryTextColor;
            _currentTintColor = UnfocussedBorderColor;

            _prefixImage.Enabled = false;

            // Generate an Id so we can scroll it into view later
            _inputEditText.Id = GenerateViewId();

            // With no attributes none of the setters run, so the EditText keeps the input type,
            // hint and title text from the inflated layout.
            if (attrs != null)
            {
                // IsPassword is applied before InputType; when IsPassword is true the later
                // InputType call still produces the password type because UpdateInputType checks
                // IsPassword. The typed array must be recycled after reading.
                var atts = Context.ObtainStyledAttributes(attrs, Resource.Styleable.InputControl);
                IsPassword = atts.GetBoolean(Resource.Styleable.InputControl_isPassword, false);
                HideTitle = atts.GetBoolean(Resource.Styleable.InputControl_hideTitle, false);
                Title = atts.GetString(Resource.Styleable.InputControl_title);
                Placeholder = atts.GetString(Resource.Styleable.InputControl_placeholder);
                InputType = (InputTypes)atts.GetInt(Resource.Styleable.InputControl_inputType, (int)InputTypes.ClassText);
                ImeType = (ImeAction)atts.GetInt(Resource.Styleable.InputControl_imeType, (int)ImeAction.Unspecified);
                PrefixDrawable = atts.GetDrawable(Resource.Styleable.InputControl_prefix);
                atts.Recycle();
            }
        }

        #endregion

        #region Password Reveal

        /// <summary>
        /// Activated on the reveal button is the reveal flag: true shows plain text, false masks it
        /// when IsPassword is set.
        /// </summary>
        private void TogglePasswordReveal(object sender, EventArgs e)
        {
            _revealButton.Activated = !_revealButton.Activated;
            UpdatePasswordModeState();
        }

        public void SetPasswordReveal(bool reveal)
        {
            _revealButton.Activated = reveal;
            UpdatePasswordModeState();
        }

        #endregion

        /// <summary>
        /// Focus gain always shows the focused look; focus loss picks normal or error colours. For
        /// example, an empty field with a validator that would fail still counts as valid and gets
        /// the thin unfocused border.
        /// </summary>
        private void InputTextFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            _prefixImage.Enabled = e.HasFocus;
            FocusChanged?.Invoke(this, e.HasFocus);

            if (e.HasFocus)
            {
                _prefixImage.Hovered = false;
                _revealButton.Hovered = false;
                AnimateBorder(FocussedBorderColor, BorderWidthThick);
                AnimateTextColor(PrimaryTextColor);
                AnimateTintColor(FocussedBorderColor);
            }
            else
            {
                bool isValid = true;

                // We execute the ValidateInputCommand inside an if, as we can check short-circuit this if the field
                // is empty. We'll check if this has some inputted text first, then perform validation.
                if (ValidateInputCommand != null && !string.IsNullOrEmpty(InputText))
                {
                    // We & this against our validity so that we don't overwrite a non-validity after the first one
                    isValid &= ValidateInputCommand();
                }

                _prefixImage.Hovered = !isValid;
                _revealButton.Hovered = !isValid;
                AnimateBorder(isValid ? UnfocussedBorderColor : ErrorColor, isValid ? BorderWidthThin : BorderWidthThick);
                AnimateTextColor(isValid ? PrimaryTextColor : ErrorColor);
                AnimateTintColor(isValid ? UnfocussedBorderColor : ErrorColor);
            }
        }

        /// <summary>
        /// Only a Done action on a field configured with ImeAction.Done and a DoneCommand is
        /// consumed; other actions fall through to the default handling.
        /// </summary>
        private void InputTextEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // By default we're not marking this text field as the one to handle the event
            e.Handled = false;

            if (e.ActionId == ImeAction.Done && ImeType == ImeAction.Done && DoneCommand != null)
            {
                // The command receives a null parameter; DismissKeyboard then clears focus, which
                // also triggers validation through the focus handler.
                DoneCommand.Execute(null);
                DismissKeyboard();

                // Mark as handled if we're knowingly working on the response
                e.Handled = true;

                // Automatically hide the password again if the user hits the done button
                if (_revealButton.Activated)
                {
                    // Flips Activated back to false, so UpdatePasswordModeState masks the text
                    // again.
                    TogglePasswordReveal(sender, e);
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Lets binding listeners observe typed changes, since InputText has no backing field of
        /// its own.
        /// </summary>
        private void InputTextChanged(object sender, TextChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new(nameof(InputText)));
        }

        #endregion

        #region Title Behaviour

        private void UpdateTitle()
        {
            // A null title from the attributes clears the title text.
            _titleTextView.Text = Title;
        }

        private void UpdateTitleVisibility()
        {
            // The spacer is hidden with the title so no empty gap remains above the field.
            _titleTextView.Visibility = HideTitle ? ViewStates.Gone : ViewStates.Visible;
            _titleTextViewSpacer.Visibility = HideTitle ? ViewStates.Gone : ViewStates.Visible;
        }

        #endregion

        #region Placeholder Behaviour

        private void UpdatePlaceholder()
        {
            _inputEditText.Hint = Placeholder;
        }

        #endregion

        #region Password Behaviour

        private void UpdateIsPassword()
        {
            // The spacer takes the button's place when the button is hidden, and disappears when
            // the button is shown, keeping the text inset consistent.
            _revealButton.Visibility = IsPassword ? ViewStates.Visible : ViewStates.Gone;
            _revealButtonSpacer.Visibility = IsPassword ? ViewStates.Gone : ViewStates.Visible;
            UpdateInputType();
            UpdatePasswordModeState();
        }

        private void UpdateInputType()
        {
            // We store the old selection state as we're going to recreate the text field
            var selectionStart = _inputEditText.SelectionStart;
            var selectionEnd = _inputEditText.SelectionEnd;
            // Password mode always uses ClassText with the password variation, regardless of the
            // InputType property.
            _inputEditText.InputType = IsPassword ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputType;
            // Restores the caret and selection captured before the change so editing resumes where
            // it was.
            _inputEditText.SetSelection(selectionStart, selectionEnd);
        }

        private void UpdateImeType()
        {
            _inputEditText.ImeOptions = _imeType;
        }

        #endregion

        #region Animations

        private void UpdateEnabledState()
        {
            // Reads base.Enabled because the overridden property has already stored the new value
            // there.
            _inputEditText.Enabled = base.Enabled;
        }

        private Drawable _prefixDrawable;
        private InputTypes _inputType;
        private ImeAction _imeType;

        private void UpdatePrefixDrawable()
        {
            // A null drawable hides the prefix button and shows its spacer in its place; otherwise
            // the reverse.
            _prefixImage.Visibility = _prefixDrawable == null ? ViewStates.Gone : ViewStates.Visible;
            _prefixImageSpacer.Visibility = _prefixDrawable == null ? ViewStates.Visible : ViewStates.Gone;
            _prefixImage.SetImageDrawable(_prefixDrawable);
        }

        private void UpdatePasswordModeState()
        {
            // We store the old selection state as we're going to recreate the text field
            var selectionStart = _inputEditText.SelectionStart;
            var selectionEnd = _inputEditText.SelectionEnd;
            // Text is masked only when the field is a password and the reveal button is not
            // activated.
            if (IsPassword && !_revealButton.Activated)
            {
                _inputEditText.TransformationMethod = new PasswordTransformationMethod();
            }
            else
            {
                _inputEditText.TransformationMethod = null;
            }
            _inputEditText.SetSelection(selectionStart, selectionEnd);
        }

        /// <summary>
        /// ValueAnimator.OfArgb needs API 21 (Lollipop); older versions interpolate the same ARGB
        /// ints through ArgbEvaluator.
        /// </summary>
        private void AnimateBorder(Color col, float width)
        {
            ValueAnimator animator = null;

            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                animator = ValueAnimator.OfObject(new ArgbEvaluator(), _currentBorderColor.ToArgb(), col.ToArgb());
            }
            else
            {
                animator = ValueAnimator.OfArgb(_currentBorderColor.ToArgb(), col.ToArgb());
            }

            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(AnimationDuration);
            animator.Update += (sender, e) =>
            {
                // Requires the background ImageView's drawable to be a GradientDrawable, otherwise
                // this cast throws on every frame.
                var border = (GradientDrawable)_background.Drawable;
                var color = new Color((int)e.Animation.AnimatedValue);
                // Width is not animated: the target width is applied from the first frame while
                // only the colour blends, linearly, so at 150 ms each channel is halfway between
                // start and target.
                border.SetStroke(Utilities.Dimensions.DPtoPXRounded(width), color);
            };
            animator.AnimationEnd += (sender, e) =>
            {
                // Updated only on completion, so an animation started before this one finishes
                // begins from the previous target colour, not from the colour currently on screen.
                _currentBorderColor = col;
            };
            animator.Start();
        }

        /// <summary>
        /// Same pattern as AnimateBorder, applied to the EditText's text colour.
        /// </summary>
        private void AnimateTextColor(Color col)
        {
            ValueAnimator animator = null;
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                animator = ValueAnimator.OfObject(new ArgbEvaluator(), _currentTextColor.ToArgb(), col.ToArgb());
            }
            else
            {
                animator = ValueAnimator.OfArgb(_currentTextColor.ToArgb(), col.ToArgb());
            }

            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(AnimationDuration);
            animator.Update += (sender, e) =>
            {
                var color = new Color((int)e.Animation.AnimatedValue);
                _inputEditText.SetTextColor(color);
            };
            animator.AnimationEnd += (sender, e) =>
            {
                _currentTextColor = col;
            };
            animator.Start();
        }

        /// <summary>
        /// Tints only the reveal button through a colour filter; the prefix image is left untinted
        /// and signals state through Enabled and Hovered instead.
        /// </summary>
        private void AnimateTintColor(Color col)
        {
            ValueAnimator animator = null;
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                animator = ValueAnimator.OfObject(new ArgbEvaluator(), _currentTintColor.ToArgb(), col.ToArgb());
            }
            else
            {
                animator = ValueAnimator.OfArgb(_currentTintColor.ToArgb(), col.ToArgb());
            }

            animator.SetInterpolator(new LinearInterpolator());
            animator.SetDuration(AnimationDuration);
            animator.Update += (sender, e) =>
            {
                var color = new Color((int)e.Animation.AnimatedValue);
                _revealButton.SetColorFilter(color);
            };
            animator.AnimationEnd += (sender, e) =>
            {
                _currentTintColor = col;
            };
            animator.Start();
        }

        #endregion

    }

}
