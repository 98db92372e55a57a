/*
 * Shows tags in a RecyclerView through MvvmCross binding, one fixed layout per row, and sends taps
 * on a row's delete button to ItemDeleteCommand. The owner sets that command after construction,
 * and the tag passed to it is whatever the row is bound to when the tap happens.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using System.Windows.Input;

namespace SolsaVel.Droid.Controls.Adapters
{
    public class TagLayoutAdapter : MvxRecyclerAdapter
    {
        private Context _context;

        /// <summary>
        /// May stay null, in which case delete taps do nothing.
        /// </summary>
        public ICommand ItemDeleteCommand { get; set; }

        public TagLayoutAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            _context = context;
        }

        public override int GetItemViewType(int position)
        {
            return Resource.Layout.ssbtn_select_tag;
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(_context, BindingContext.LayoutInflaterHolder);

            var itemView = itemBindingContext.BindingInflate(viewType, parent, false);

            // A layout without delete_btn still inflates normally; that row simply gets no delete
            // handling.
            var deleteButton = itemView.FindViewById<ImageButton>(Resource.Id.delete_btn);
            if (deleteButton != null)
            {
                deleteButton.Click += (s, e) =>
                {
                    // DataContext is read at tap time rather than at creation, so a recycled row
                    // passes its current tag; a context that is not a SelectableTag passes null.
                    DeleteButton_Click(itemBindingContext.DataContext as SelectableTag);
                };
            }
            return new MvxRecyclerViewHolder(itemView, itemBindingContext);
        }

        private void DeleteButton_Click(SelectableTag tag)
        {
            // A null command or a false CanExecute skips Execute, so a refused delete produces no
            // feedback.
            if (ItemDeleteCommand?.CanExecute(tag) ?? false)
            {
                ItemDeleteCommand.Execute(tag);
            }
        }
    }
}
