using Android.Views;
using Android.Widget;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Droid.Views.Home
{
    public class SettingsItemFooterViewHolder : SettingsItemViewHolder
    {
        TextView _versionTextView;
        TextView _copyrightTextView;
        TextView _patentTextView;

        public SettingsItemFooterViewHolder(View itemView) : base(itemView)
        {
            _versionTextView = itemView.FindViewById<TextView>(Resource.Id.versionTextView);
            _copyrightTextView = itemView.FindViewById<TextView>(Resource.Id.copyrightTextView);
            _patentTextView = itemView.FindViewById<TextView>(Resource.Id.patentTextView);
        }

        public void Bind(SettingsItemAppVersionFooter item)
        {
            base.Bind(item);

            // With a null item the views keep whatever text a previous bind left in them.
            if (item != null)
            {
                _versionTextView.Text = item.VersionText;
                _copyrightTextView.Text = item.CopyrightText;
                _patentTextView.Text = item.PatentText;
                // Gone rather than Invisible, so an empty patent line takes no height in the
                // footer.
                _patentTextView.Visibility = string.IsNullOrEmpty(item.PatentText) ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
