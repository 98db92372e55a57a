/*
 * Shows a settings toggle as a checkbox in a list row. Bind copies the item's enabled and on state
 * into the checkbox and picks white text with a themed tint when the item is enabled, or gray for
 * both when it is not. Refresh only re-syncs the checked state from the current data context.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding.BindingContext;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Droid.Views.Home
{
    public class SettingsItemAutoToggleViewHolder : SettingsItemViewHolder
    {
        CheckBox _checkboxView;

        Color _enabledTint;
        Color _disabledTint;

        public SettingsItemAutoToggleViewHolder(View itemView) : base(itemView)
        {
            _checkboxView = itemView.FindViewById<CheckBox>(Resource.Id.checkbox);

            _enabledTint = new Color(ContextCompat.GetColor(itemView.Context, Resource.Color.monitor_label_color));
            _disabledTint = Color.Gray;
        }

        public void Bind(SettingsItemAutoToggle item)
        {
            base.Bind(item);
            
            if (item != null)
            {
                var color = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.white));

                _checkboxView.Enabled = item.Enabled;
                _checkboxView.Checked = item.On;
                _checkboxView.SetTextColor(item.Enabled ? color : Color.Gray);
                _checkboxView.ButtonTintList = ColorStateList.ValueOf(item.Enabled ? _enabledTint : _disabledTint);
            }
        }

        /// <summary>
        /// Leaves the enabled state and colors as Bind set them and re-reads only Checked; nothing
        /// happens when the data context is not a SettingsItemAutoToggle.
        /// </summary>
        public override void Refresh(bool rebuildUI = true)
        {
            base.Refresh(rebuildUI);

            var item = DataContext as SettingsItemAutoToggle;
            if (item != null)
            {
                _checkboxView.Checked = item.On;
            }
        }
    }
}
