/*
 * Binds a settings toggle row: the title text, gray when the item is disabled, and a RadioButton
 * whose checked and enabled states follow the item's On and Enabled values. Refresh reapplies the
 * title and checked state from the holder's current DataContext without a full Bind, after the
 * base refresh has run. It does not update the title colour or the RadioButton's enabled state, so
 * those keep their values from the last Bind.
 */
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Util;
using SolsaVel;
using SolsaVel.Core.ViewModels.Settings.Items;
using Android.Graphics;
using Android.Graphics.Drawables;
using SolsaVel.Droid.Converters;
using SolsaVel.Droid.Utilities;
using AndroidX.ConstraintLayout.Widget;
using Android.Text;
using AndroidX.Core.Widget;
using SolsaVel.Droid.Controls;

namespace SolsaVel.Droid.Views.Home
{
    public class SettingsItemToggleViewHolder : SettingsItemViewHolder
    {
        TextView _titleTextView;
        TextView _subtitleTextView;
        RadioButton _toggleView;

        public SettingsItemToggleViewHolder(View itemView) : base(itemView)
        {
            _titleTextView = itemView.FindViewById<TextView>(Resource.Id.titleTextView);
            _subtitleTextView = itemView.FindViewById<TextView>(Resource.Id.subTitleTextView);
            _toggleView = itemView.FindViewById<RadioButton>(Resource.Id.toggleView);
        }

        public void Bind(SettingsItemToggle item)
        {
            base.Bind(item);

            if (item != null)
            {
                Color textColor = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.text));
                _titleTextView.Text = item.Title;
                _titleTextView.SetTextColor(item.Enabled ? textColor : Color.Gray);

                _toggleView.Enabled = item.Enabled;
                _toggleView.Checked = item.On;
            }
        }

        public override void Refresh(bool rebuildUI = true)
        {
            base.Refresh(rebuildUI);

            // The title and checked state are updated whatever rebuildUI is. If the DataContext is
            // not a SettingsItemToggle, only the base refresh takes effect.
            if (DataContext is SettingsItemToggle item)
            {
                _titleTextView.Text = item.Title;
                _toggleView.Checked = item.On;
            }
        }
    }
}
