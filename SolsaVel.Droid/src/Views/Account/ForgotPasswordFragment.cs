/*
 * Android view for the password-reset screen. When the view is created it finds the email input,
 * the reset button and a frame used to take focus, and it wires them only while the screen is
 * resumed. Email validation is handed to the view model, and the view model's reset-failed and
 * reset-started events switch the input's error state on and off. Handlers and the validation
 * callback are attached in OnResume and removed in OnPause. Whenever the keyboard closes or the
 * reset button is clicked, focus moves to the frame, which leaves the email field unfocused.
 */
namespace SolsaVel.Droid.Views.Account
{
    using System;
    using Android.Views;
    using Android.Widget;
    using SolsaVel.Core.ViewModels.Account;
    using SolsaVel.Droid.Controls;
    using SolsaVel.Droid.Presenter;

    [BravodexSlideLeftRightFragmentPresentation]
    public class ForgotPasswordFragment : BaseFragment<ForgotPasswordViewModel>
    {
        FrameLayout _focusGrabber;
        InputControl _emailInput;
        Button _resetPasswordButton;

        protected override int FragmentLayoutId => Resource.Layout.fragment_forgot_password;

        protected override bool ForcePortrait => true;

        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _focusGrabber = view.FindViewById<FrameLayout>(Resource.Id.forgot_password_focus_grabber);

            _resetPasswordButton = view.FindViewById<Button>(Resource.Id.forgot_password_reset_password_button);
            _emailInput = view.FindViewById<InputControl>(Resource.Id.forgot_password_email_input);

            NavBar.InheritAppearance = true;
        }
		
        public override void OnResume()
        {
            base.OnResume();
            
            _resetPasswordButton.Click += OnResetPasswordButtonClicked;
            // Validation returns false when no view model is bound.
            _emailInput.ValidateInputCommand = () => ViewModel?.ValidateEmail() ?? false;

            if(ViewModel != null)
            {
                ViewModel.ResetPasswordFailed += OnSignInFailed;
                ViewModel.ResetPasswordStarted += OnSignInStarted;
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            _resetPasswordButton.Click -= OnResetPasswordButtonClicked;
            // Setting the callback to null drops the lambda, so the input no longer holds on to
            // this fragment while it is paused.
            _emailInput.ValidateInputCommand = null;

            if(ViewModel != null)
            {
                ViewModel.ResetPasswordFailed -= OnSignInFailed;
                ViewModel.ResetPasswordStarted -= OnSignInStarted;
            }
        }

        void OnSignInFailed(object sender, EventArgs e)
        {
            _emailInput?.SetToErrorState();
        }

        void OnSignInStarted(object sender, EventArgs e)
        {
            _emailInput?.ClearErrorState();
        }

        void OnResetPasswordButtonClicked(object sender, EventArgs e)
        {
            DismissKeyboard();
            // Moving focus to the frame takes it off the email field after the keyboard is
            // dismissed.
            _focusGrabber.RequestFocus();
        }

        void DismissKeyboard()
        {
            _emailInput.DismissKeyboard();
        }

        protected override void OnKeyboardVisibilityChanged(bool visibility)
        {
            base.OnKeyboardVisibilityChanged(visibility);

            // Only the hiding of the keyboard is handled here; when the keyboard opens, focus
            // stays where it is.
            if (!visibility)
            {
                _emailInput.ClearFocus();
                _focusGrabber.RequestFocus();
            }
        }
    }
}
