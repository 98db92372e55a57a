/*
 * Shows the measurement layers list in a modal fragment that slides in from the side and keeps the
 * current orientation. CreateView finds the panels and list, builds the adapter with this
 * fragment's press commands, and gives the top and bottom panels shadows. BindView then binds the
 * adapter's rows and visibility toggle, and the fragment's per-layer commands, to the view model.
 * A tap forwards the layer to the bound select command. A long press on a non-background layer
 * opens a popup whose rename, delete and export choices run the matching bound commands.
 */
using AndroidX.AppCompat.Widget;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.DroidX.RecyclerView;
using static Android.Views.View;
using SolsaVel.Droid.Controls;
using SolsaVel.Droid.Controls.Adapters;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Measurement.Layers;
using SolsaVel.Droid.Presenter;

namespace SolsaVel.Droid.Views.Measurement
{
    [BravodexSlideLeftRightFragmentPresentation(IsModal = true, EnterAnimation = Resource.Animation.slide_in_left, ExitAnimation = Resource.Animation.slide_out_left, PopEnterAnimation = Resource.Animation.slide_out_left, PopExitAnimation = 2130772024)]
    public class MeasurementLayersFragment : BaseFragment<MeasurementLayersViewModel>
    {
        private View _topPanelElevationRoot;
        private View _bottomPanelElevationRoot;
        private View _topPanelElevationSeparator;
        private View _bottomPanelElevationSeparator;
        private MvxRecyclerView _layersRecyclerView;
        private MeasurementLayersAdapter _layersAdapter;
        private IMvxCommand<(View, MeasurementLayer)> _itemLongPressCommand;
        private IMvxCommand<MeasurementLayer> _itemPressCommand;

        protected override int FragmentLayoutId => Resource.Layout.measurement_layers_screen;

        protected override bool LockToCurrentOrientation => true;

        /// <summary>
        /// Created on first read and then cached, so the adapter and any later reader share one
        /// instance; the tuple carries the pressed row's view so the popup can be anchored to it.
        /// </summary>
        public IMvxCommand<(View view, MeasurementLayer layer)> ItemLongPressCommand => _itemLongPressCommand ?? (_itemLongPressCommand = new MvxCommand<(View view, MeasurementLayer layer)>(OnItemLongPress));

        public IMvxCommand<MeasurementLayer> ItemPressCommand => _itemPressCommand ?? (_itemPressCommand = new MvxCommand<MeasurementLayer>(OnItemPress));

        /// <summary>
        /// Filled by the binding in BindView with the view model's SelectedLayerCommand; these four
        /// commands stay null until binding applies, which the ?. calls below tolerate.
        /// </summary>
        public IMvxCommand<MeasurementLayer> ItemSelectedCommand { get; set; }

        public IMvxCommand<MeasurementLayer> ItemRenameCommand { get; set; }

        public IMvxCommand<MeasurementLayer> ItemDeleteCommand { get; set; }

        public IMvxCommand<MeasurementLayer> ItemExportCommand { get; set; }

        protected override void CreateView(View view)
        {
            base.CreateView(view);

            _topPanelElevationRoot = view.FindViewById(Resource.Id.topPanelElevationRoot);
            _topPanelElevationSeparator = view.FindViewById(Resource.Id.topPanelElevationSeparator);
            _bottomPanelElevationRoot = view.FindViewById(Resource.Id.bottomPanelElevationRoot);
            _bottomPanelElevationSeparator = view.FindViewById(Resource.Id.bottomPanelElevationSeparator);
            _layersRecyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.measurementLayers_layersRecyclerView);

            // BindView binds this adapter's ItemsSource and ToggleLayerVisibilityCommand, so the
            // instance must exist before binding runs; reading the two press properties here is
            // what first creates those commands.
            _layersAdapter = new MeasurementLayersAdapter(Context, BindingContext)
            {
                ItemPressCommand = ItemPressCommand,
                ItemLongPressCommand = ItemLongPressCommand
            };
            _layersRecyclerView.Adapter = _layersAdapter;

            var shadowSize = Resources.GetDimension(Resource.Dimension.shadowSizeMedium);
            // The top shadow is shifted down and shortened by one shadow size; for example, a
            // shadowSize of 4 gives OffsetY 4 and ReduceSizeY 4.
            _topPanelElevationRoot.OutlineProvider = new ShadowOutlineProvider { OffsetY = shadowSize, ReduceSizeY = shadowSize };
            _topPanelElevationSeparator.Visibility = ViewStates.Visible;
            _topPanelElevationRoot.Elevation = shadowSize;

            // The bottom shadow is shifted the opposite way, by twice the size; for example, a
            // shadowSize of 4 gives OffsetY -8 and ReduceSizeY 4.
            _bottomPanelElevationRoot.OutlineProvider = new ShadowOutlineProvider { OffsetY = -(shadowSize * 2), ReduceSizeY = shadowSize };
            _bottomPanelElevationSeparator.Visibility = ViewStates.Visible;
            _bottomPanelElevationRoot.Elevation = shadowSize;
        }

        protected override void BindView()
        {
            base.BindView();

            var bindingSet = CreateBindingSet<MeasurementLayersFragment, MeasurementLayersViewModel>();
            bindingSet.Bind(this).For(v => v.ItemSelectedCommand).To(vm => vm.SelectedLayerCommand);
            bindingSet.Bind(this).For(v => v.ItemRenameCommand).To(vm => vm.RenameLayerCommand);
            bindingSet.Bind(this).For(v => v.ItemDeleteCommand).To(vm => vm.DeleteLayerCommand);
            bindingSet.Bind(this).For(v => v.ItemExportCommand).To(vm => vm.ExportLayerCommand);
            // Rows and the visibility toggle go straight to the view model, while taps and long
            // presses are routed through this fragment's commands.
            bindingSet.Bind(_layersAdapter).For(v => v.ItemsSource).To(vm => vm.Layers);
            bindingSet.Bind(_layersAdapter).For(v => v.ToggleLayerVisibilityCommand).To(vm => vm.ToggleLayerVisibilityCommand);
            bindingSet.Apply();
        }

        private void OnItemPress(MeasurementLayer item)
        {
            // If binding has not applied yet, the command is null and the tap is ignored.
            ItemSelectedCommand?.Execute(item);
        }

        private void OnItemLongPress((View view, MeasurementLayer layer) item)
        {
            // Background layers get no context menu, so they cannot be renamed, deleted or
            // exported from here.
            if (item.layer.IsBackground)
            {
                return;
            }

            var popup = new PopupMenu(Context, item.view);
            popup.Inflate(Resource.Menu.measurement_layer_context_menu);

            // The third item is taken by position, not by id, so reordering
            // measurement_layer_context_menu changes which entry this enables; it is enabled only
            // for layers that are not base layers.
            var exportMenu = popup.Menu.GetItem(2);
            exportMenu.SetEnabled(item.layer != null && item.layer?.IsBase == false);

            // The handler captures this long-press tuple, so each popup acts on the layer that
            // opened it; ids not listed below do nothing.
            popup.MenuItemClick += (s1, arg1) =>
            {
                switch (arg1.Item.ItemId)
                {
                    case Resource.Id.measurementLayerContextMenu_renameMenuItem:
                        ItemRenameCommand?.Execute(item.layer);
                        break;
                    case Resource.Id.measurementLayerContextMenu_deleteMenuItem:
                        ItemDeleteCommand?.Execute(item.layer);
                        break;
                    case Resource.Id.measurementLayerContextMenu_exportMenuItem:
                        ItemExportCommand?.Execute(item.layer);
                        break;
                    default:
                        break;
                }
            };

            // The popup appears anchored to the long-pressed row's view.
            popup.Show();
        }
    }
}
