/*
 * Presents the measurement layers help screen as a modal slide-up fragment whose layout is bound
 * to MeasurementHelpViewModel through BaseFragment.
 */
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Droid.Presenter;

namespace SolsaVel.Droid.Views.Measurement
{
    [BravodexSlideUpFragmentPresentation(IsModal = true)]
    public class MeasurementHelpFragment : BaseFragment<MeasurementHelpViewModel>
    {
        protected override int FragmentLayoutId => Resource.Layout.measurement_layers_help_screen;
    }
}
