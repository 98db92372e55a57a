/*
 * Shows a measurement replay screen: it inflates the replay layout, looks up the selected-element
 * drawing control, and binds that control to the view model. The control gets the view model
 * itself, its Redraw value and its left and right arrow commands.
 */
using Android.Views;

using SolsaVel.Core.ViewModels.Measurement.Internal;

using MvvmCross.Binding.BindingContext;
using SolsaVel.Droid.Presenter;
using SolsaVel.Droid.Controls;

namespace SolsaVel.Droid.Views.Measurement
{
    [BravodexSlideLeftRightFragmentPresentation]
    public class MeasurementReplayFragment : BaseFragment<MeasurementReplayViewModel>
    {
        private SkiaSelectedElementControl _selectedControl;

        protected override int FragmentLayoutId => Resource.Layout.FragmentMeasurementReplay;

        protected override void CreateView(View view)
        {
            base.CreateView(view);
           
            // BindView binds this field, so it has to be assigned before binding runs.
            _selectedControl = view.FindViewById<SkiaSelectedElementControl>(Resource.Id.SelectedControl);
        }

        protected override void BindView()
        {
            base.BindView();


            var set = this.CreateBindingSet<MeasurementReplayFragment, MeasurementReplayViewModel>();

            // Binds the whole view model rather than one of its members.
            set.Bind(_selectedControl).For(v => v.ViewModel).To(vm => vm);

            set.Bind(_selectedControl).For(v => v.Redraw).To(vm => vm.Redraw);

            set.Bind(_selectedControl).For(v => v.OnLeftArrowCommand).To(vm => vm.LeftArrowCommand);
            set.Bind(_selectedControl).For(v => v.OnRightArrowCommand).To(vm => vm.RightArrowCommand);

            // No binding in the set takes effect until Apply is called.
            set.Apply();
        }


    }
}
