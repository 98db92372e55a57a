/*
 * Welcome screen that clears the back stack when it is shown and underlines the link text for an
 * existing account.
 */
namespace SolsaVel.Droid.Views.AppStartup
{
    using Android.Graphics;
    using Android.Views;
    using Android.Widget;
    using SolsaVel.Core.ViewModels.AppStartup;
    using SolsaVel.Droid.Presenter;

    [BravodexFragmentPresentation(ClearBackStack = true)]
    public class WelcomeFragment : BaseFragment<WelcomeViewModel>
    {
        TextView _linkText;

        protected override int FragmentLayoutId => Resource.Layout.fragment_welcome;

        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _linkText = view.FindViewById<TextView>(Resource.Id.welcome_already_account_link);
            // OR-ing keeps the paint's existing flags and adds only the underline.
            _linkText.PaintFlags |= PaintFlags.UnderlineText;
        }
    }
}
