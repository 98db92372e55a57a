/*
 * Shows the account-deletion screen as a modal that slides up and is locked to portrait. The
 * shared fragment base inflates and binds the layout, and CreateView adds nothing beyond the base.
 */
namespace SolsaVel.Droid.Views.Account
{
    using Android.Views;
    using SolsaVel.Core.ViewModels.Account;
    using SolsaVel.Droid.Presenter;

    [BravodexSlideUpFragmentPresentation(IsModal = true)]
    public class AccountDeletionFragment : BaseFragment<AccountDeletionViewModel>
    {
        protected override int FragmentLayoutId => Resource.Layout.fragment_deleting_account;

        protected override bool ForcePortrait => true;

        protected override void CreateView(View view)
        {
            base.CreateView(view);
        }
    }
}
