/*
 * Fills a settings row that has an icon, a title and an optional subtitle from a
 * SettingsItemIconCommand. Bind sets the texts and hides the subtitle when it is null or empty. It
 * hides the icon when it is SettingsIcon.None. Text and icon are white when the item is enabled
 * and gray when it is not.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding.BindingContext;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Droid.Converters;

namespace SolsaVel.Droid.Views.Home
{
	public class SettingsItemIconCommandViewHolder : SettingsItemViewHolder
	{
		ImageView _iconImageView;
		TextView _titleTextView;
		TextView _subtitleTextView;

		/// <summary>
		/// One converter per holder, reused on every Bind to turn the item's icon value into a
		/// drawable.
		/// </summary>
		SettingsIconToDrawableConverter _iconConverter = new SettingsIconToDrawableConverter();

        public SettingsItemIconCommandViewHolder(View itemView) : base(itemView)
        {
            _iconImageView = itemView.FindViewById<ImageView>(Resource.Id.icon);
            _titleTextView = itemView.FindViewById<TextView>(Resource.Id.title);
            _subtitleTextView = itemView.FindViewById<TextView>(Resource.Id.subtitle);

        }

        public void Bind(SettingsItemIconCommand item)        
        {            
			base.Bind(item);

			if (item != null)
			{
                var color = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.white));

                _titleTextView.Text = item.Title;
                _titleTextView.SetTextColor(item.Enabled ? color : Color.Gray);

                _subtitleTextView.Text = item.Subtitle;
				_subtitleTextView.Visibility = string.IsNullOrEmpty(item.Subtitle) ? ViewStates.Gone : ViewStates.Visible;
                _subtitleTextView.SetTextColor(item.Enabled ? color : Color.Gray);

                // The drawable is set even for SettingsIcon.None, and the next line then hides the
                // view, so a recycled row shows no earlier icon.
                _iconImageView.SetImageDrawable(_iconConverter.Convert(item.Icon));
				_iconImageView.Visibility = item.Icon != SettingsIcon.None ? ViewStates.Visible : ViewStates.Gone;
                _iconImageView.SetColorFilter(item.Enabled ? color : Color.Gray);                                
			}
		}
	}
}
