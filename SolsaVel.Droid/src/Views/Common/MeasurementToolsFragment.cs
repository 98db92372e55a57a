/*
 * Shows the measurement tools as a list on a modal screen that slides in and out, reusing the
 * settings layout and its list adapter. CreateView finds the views, creates the adapter and gives
 * the toolbar area a shadow. BindView then links the view model's Tools to this fragment's Tools
 * property, which passes the items to the adapter. Tools can only be used after CreateView has
 * created the adapter.
 */
using System.Collections;

using Android.OS;
using Android.Views;

using AndroidX.RecyclerView.Widget;

using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Droid.Controls;
using SolsaVel.Droid.Controls.LayoutManagers;
using SolsaVel.Droid.Presenter;
using SolsaVel.Droid.Views.Settings;

using MvvmCross.Binding.BindingContext;

namespace SolsaVel.Droid.Views.Common
{
    [BravodexSlideLeftRightFragmentPresentation(IsModal = true, EnterAnimation = Resource.Animation.fragment_open_main_enter, ExitAnimation = Resource.Animation.fragment_close_main_exit, PopEnterAnimation = Resource.Animation.fragment_close_main_exit, PopExitAnimation = Resource.Animation.fragment_close_main_enter)]
    public class MeasurementToolsFragment : BaseFragment<MeasurementToolsViewModel>
    {
        private SmoothScrollerRecyclerView _recyclerView;
        private SettingsRecyclerAdapter _recyclerAdapter;

        private View _elevationRoot;
        private View _elevationSeparator;

        protected override int FragmentLayoutId => Resource.Layout.fragment_view_settings;

        protected override bool LockToCurrentOrientation => true;

        /// <summary>
        /// Holds no copy of its own. It reads and writes the adapter's items directly, so using it
        /// before CreateView throws on the null adapter.
        /// </summary>
        public IEnumerable Tools { get => _recyclerAdapter.Items; set => _recyclerAdapter.Items = value; }

        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _elevationRoot = view.FindViewById<View>(Resource.Id.elevation_root);
            _elevationSeparator = view.FindViewById<View>(Resource.Id.elevation_separator);

            _recyclerView = view.FindViewById<SmoothScrollerRecyclerView>(Resource.Id.settings_recyclerview);
            // Keeps any layout manager the layout already sets, and adds a vertical linear one
            // only when none exists.
            if (_recyclerView.GetLayoutManager() == null)
            {
                _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            }
            _recyclerAdapter = new SettingsRecyclerAdapter();
            _recyclerView.SetAdapter(_recyclerAdapter);

            // One dimension sets the elevation and both outline adjustments, so they stay in step
            // if the resource changes.
            float elevation = Resources.GetDimension(Resource.Dimension.toolbar_elevation_divider);
            _elevationRoot.OutlineProvider = new ShadowOutlineProvider() { OffsetY = elevation, ReduceSizeY = elevation };
            _elevationSeparator.Visibility = ViewStates.Visible;
            _elevationRoot.Elevation = elevation;
        }

        protected override void BindView()
        {
            base.BindView();
            var set = this.CreateBindingSet<MeasurementToolsFragment, MeasurementToolsViewModel>();
            // Binds through the fragment's Tools property, so each collection the view model
            // provides replaces the adapter's items.
            set.Bind(this).For(v => v.Tools).To(vm => vm.Tools);
            set.Apply();
        }
    }
}
