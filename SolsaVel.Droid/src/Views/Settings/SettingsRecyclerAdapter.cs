// The rows of a settings list: each kind of item has its row layout and view holder.
using System.Collections;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.Extensions;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Droid.Views.Home;

namespace SolsaVel.Droid.Views.Settings
{
    public class SettingsRecyclerAdapter : RecyclerView.Adapter
    {
        IEnumerable _items;

        public IEnumerable Items
        {
            get => _items;
            set
            {
                _items = value;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => _items?.Count() ?? 0;

        public override int GetItemViewType(int position) => _items.ElementAt(position) switch
        {
            SettingsItemIconCommand => Resource.Layout.settings_item_icon_command,
            SettingsItemCommand => Resource.Layout.settings_item_command,
            SettingsItemToggle => Resource.Layout.settings_item_toggle,
            SettingsItemAutoToggle => Resource.Layout.settings_item_auto_toggle,
            SettingsItemSlider => Resource.Layout.settings_item_slider,
            SettingsItemAppVersionFooter => Resource.Layout.settings_item_footer,
            _ => Resource.Layout.settings_item_separator,
        };

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(viewType, parent, false);
            return viewType switch
            {
                Resource.Layout.settings_item_icon_command => new SettingsItemIconCommandViewHolder(view),
                Resource.Layout.settings_item_command => new SettingsItemCommandViewHolder(view),
                Resource.Layout.settings_item_toggle => new SettingsItemToggleViewHolder(view),
                Resource.Layout.settings_item_auto_toggle => new SettingsItemAutoToggleViewHolder(view),
                Resource.Layout.settings_item_slider => new SettingsItemSliderViewHolder(view),
                Resource.Layout.settings_item_footer => new SettingsItemFooterViewHolder(view),
                _ => new SettingsItemViewHolder(view),
            };
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = _items.ElementAt(position) as BaseSettingsItem;
            switch (holder)
            {
                case SettingsItemIconCommandViewHolder h: h.Bind(item as SettingsItemIconCommand); break;
                case SettingsItemCommandViewHolder h: h.Bind(item as SettingsItemCommand); break;
                case SettingsItemToggleViewHolder h: h.Bind(item as SettingsItemToggle); break;
                case SettingsItemAutoToggleViewHolder h: h.Bind(item as SettingsItemAutoToggle); break;
                case SettingsItemSliderViewHolder h: h.Bind(item as SettingsItemSlider); break;
                case SettingsItemFooterViewHolder h: h.Bind(item as SettingsItemAppVersionFooter); break;
                case SettingsItemViewHolder h: h.Bind(item); break;
            }
        }
    }
}
