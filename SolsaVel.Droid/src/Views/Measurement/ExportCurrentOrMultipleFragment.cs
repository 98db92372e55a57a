/*
 * Shows the export view model's layout as a modal fragment with a slide-up presentation.
 * CreateView only calls the base implementation, so all view setup is the base fragment's.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Commands;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Droid.Presenter;
using SolsaVel.Droid.Shared;

namespace SolsaVel.Droid.Views.Measurement
{
    [BravodexSlideUpFragmentPresentation(IsModal = true)]
    class ExportCurrentOrMultipleFragment : BaseFragment<ExportCurrentOrMultipleViewModel>
    {
        protected override int FragmentLayoutId => Resource.Layout.fragment_export_current_or_multiple;

        protected override void CreateView(View view)
        {
            base.CreateView(view);
        }
    }
}
