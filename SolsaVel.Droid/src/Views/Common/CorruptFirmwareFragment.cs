/*
 * Shows the corrupt-firmware screen as a slide-up fragment whose layout is bound to
 * CorruptFirmwareViewModel through BaseFragment.
 */
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Droid.Presenter;

namespace SolsaVel.Droid.Views.Common
{
    [BravodexSlideUpFragmentPresentation()]
    public class CorruptFirmwareFragment : BaseFragment<CorruptFirmwareViewModel>
    {
        protected override int FragmentLayoutId => Resource.Layout.corrupt_firmware_screen;
    }
}
