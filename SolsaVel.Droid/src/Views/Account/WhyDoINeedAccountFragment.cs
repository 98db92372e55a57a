/*
 * Shows the explanation of why an account is needed as a bouncing modal, adding nothing beyond its
 * layout.
 */
namespace SolsaVel.Droid.Views.Account
{
    using SolsaVel.Core.ViewModels.Account;
    using SolsaVel.Droid.Presenter;

    [BravodexModalBounceFragmentPresentation]
    public class WhyDoINeedAccountFragment : BaseFragment<WhyDoINeedAccountViewModel>
    {
        protected override int FragmentLayoutId => Resource.Layout.fragment_why_email_info;
    }
}
