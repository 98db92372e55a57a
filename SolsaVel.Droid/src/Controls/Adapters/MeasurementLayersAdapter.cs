// The list of the layers screen: a row per layer; tapping a row presses it and tapping its visibility icon toggles
// that layer's visibility.
using System.Windows.Input;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SolsaVel.Droid.Controls.Adapters.ViewHolders;

namespace SolsaVel.Droid.Controls.Adapters
{
    public class MeasurementLayersAdapter : MvxRecyclerAdapter
    {
        readonly Context _context;

        public MeasurementLayersAdapter(Context context, IMvxBindingContext bindingContext) : base(bindingContext as IMvxAndroidBindingContext)
        {
            _context = context;
        }

        public ICommand ItemPressCommand { get; set; }

        public ICommand ItemLongPressCommand { get; set; }

        public ICommand ToggleLayerVisibilityCommand { get; set; }

        public override int GetItemViewType(int position) => Resource.Layout.measurement_layer_item;

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(_context, BindingContext.LayoutInflaterHolder);
            var holder = new BackgroundLayerViewHolder(itemBindingContext.BindingInflate(viewType, parent, false), itemBindingContext);
            holder.ItemView.Click += (s, e) => ItemPressCommand?.Execute(holder.DataContext as MeasurementLayer);
            holder.VisibilityOptionClick += (s, e) => ToggleLayerVisibilityCommand?.Execute(holder.DataContext as MeasurementLayer);
            return holder;
        }
    }
}
