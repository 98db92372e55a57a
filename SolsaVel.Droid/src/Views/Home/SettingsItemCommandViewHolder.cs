/*
 * Fills one command row of the settings list from a SettingsItemCommand: the title, plus a
 * subtitle that collapses when empty. Both texts turn gray when the item is disabled.
 */
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Util;
using SolsaVel;
using SolsaVel.Core.ViewModels.Settings.Items;
using Android.Graphics;

namespace SolsaVel.Droid.Views.Home
{
    public class SettingsItemCommandViewHolder : SettingsItemViewHolder
    {
        TextView _titleTextView;
        TextView _subtitleTextView;

        public SettingsItemCommandViewHolder(View itemView) : base(itemView)
        {
            _titleTextView = itemView.FindViewById<TextView>(Resource.Id.titleTextView);
            _subtitleTextView = itemView.FindViewById<TextView>(Resource.Id.subTitleTextView);
        }

        public void Bind(SettingsItemCommand item)
        {
            base.Bind(item);

            // A null item changes nothing, so a recycled holder keeps showing the previous row's
            // text.
            if (item != null)
            {
                // The normal text colour is looked up from Resource.Color.text against the item
                // view's context on every bind. Color.Gray is used in its place for disabled
                // items.
                Color textColor = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.text));
                _titleTextView.Text = item.Title;
                _titleTextView.SetTextColor(item.Enabled ? textColor : Color.Gray);
                _subtitleTextView.Text = item.Subtitle;
                _subtitleTextView.Visibility = string.IsNullOrEmpty(item.Subtitle) ? ViewStates.Gone : ViewStates.Visible;
                _subtitleTextView.SetTextColor(item.Enabled ? textColor : Color.Gray);
            }
        }
    }
}
