// Stand-in for MvvmCross.DroidX.RecyclerView: a recycler view taking an MvvmCross adapter, the adapter over an items
// source (item layouts from a template selector, each holder with its own binding context), and its view holder.
using System.Collections;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using AndroidX.RecyclerView.Widget;

namespace MvvmCross.DroidX.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int ItemTemplateId { get; set; }
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }
}

namespace MvvmCross.DroidX.RecyclerView
{
    public interface IMvxRecyclerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        IMvxTemplateSelector ItemTemplateSelector { get; set; }
        object GetItem(int viewPosition);
    }

    public class MvxRecyclerView : AndroidX.RecyclerView.Widget.RecyclerView
    {
        IMvxRecyclerAdapter _adapter;

        public MvxRecyclerView(Context context, IAttributeSet attrs) : this(context, attrs, 0, new MvxRecyclerAdapter()) { }
        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs, defStyle, new MvxRecyclerAdapter()) { }
        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle, IMvxRecyclerAdapter adapter) : base(context, attrs, defStyle)
            => Adapter = adapter;

        public new IMvxRecyclerAdapter Adapter
        {
            get => _adapter;
            set { _adapter = value; SetAdapter(value as Adapter); }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set { if (Adapter != null) Adapter.ItemsSource = value; }
        }
    }

    public class MvxRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter, IMvxRecyclerAdapter
    {
        IEnumerable _itemsSource;

        public MvxRecyclerAdapter() : this(null) { }
        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext)
            => BindingContext = bindingContext ?? new MvxAndroidBindingContext(Android.App.Application.Context, null);

        protected IMvxAndroidBindingContext BindingContext { get; }
        public IMvxTemplateSelector ItemTemplateSelector { get; set; }

        public virtual IEnumerable ItemsSource
        {
            get => _itemsSource;
            set { _itemsSource = value; NotifyDataSetChanged(); }
        }

        public override int ItemCount => _itemsSource?.Count() ?? 0;
        public virtual object GetItem(int viewPosition) => _itemsSource?.ElementAt(viewPosition);
        public override int GetItemViewType(int position) => ItemTemplateSelector?.GetItemViewType(GetItem(position)) ?? 0;

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var layoutId = ItemTemplateSelector?.GetItemLayoutId(viewType) ?? viewType;
            return new MvxRecyclerViewHolder(itemBindingContext.BindingInflate(layoutId, parent, false), itemBindingContext);
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if (holder is IMvxBindingContextOwner owner) owner.BindingContext.DataContext = GetItem(position);
        }
    }

    public class MvxRecyclerViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder, IMvxBindingContextOwner
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView) => BindingContext = context;

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }
    }
}
