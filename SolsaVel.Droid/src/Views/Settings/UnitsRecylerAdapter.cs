/*
 * Drives the units settings list, using a layout resource id as each row's view type. Separator
 * items get the separator layout and every other item gets the selectable-item layout.
 * OnCreateViewHolder then receives that id and inflates it directly.
 */
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Droid.Views.Settings
{
    public class UnitsRecylerAdapter : MvxRecyclerAdapter
    {
        Context _context;

        public UnitsRecylerAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            _context = context;
        }

        public override int GetItemViewType(int position)
        {
            var raw = this.GetItem(position);
            if (raw is SeparatorSelectableUnit)
            {
                return Resource.Layout.tsetting_unit_separator;
            }
            else
            {
                return Resource.Layout.tsettings_selectable_item;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets its own binding context, built from the context passed to the
            // constructor and the adapter's inflater holder.
            var bindingContext = new MvxAndroidBindingContext(_context, BindingContext.LayoutInflaterHolder, null);
            View itemView = bindingContext.BindingInflate(viewType, parent, false);
            return new MvxRecyclerViewHolder(itemView, bindingContext);
        }
    }
}
