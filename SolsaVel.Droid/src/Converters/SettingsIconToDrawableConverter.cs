// The drawable of a settings row's icon; None has none.
using System;
using System.Globalization;
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using MvvmCross.Converters;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Droid.Converters
{
    public class SettingsIconToDrawableConverter : MvxValueConverter<SettingsIcon, Drawable>
    {
        public Drawable Convert(SettingsIcon value) => Convert(value, typeof(Drawable), null, CultureInfo.CurrentCulture);

        protected override Drawable Convert(SettingsIcon value, Type targetType, object parameter, CultureInfo culture)
        {
            var id = value switch
            {
                SettingsIcon.Save => Resource.Drawable.ic_settings_save,
                SettingsIcon.Load => Resource.Drawable.ic_settings_load,
                SettingsIcon.Export => Resource.Drawable.ic_settings_export,
                SettingsIcon.EmailAttachment => Resource.Drawable.ic_settings_email_attachment,
                SettingsIcon.Log => Resource.Drawable.ic_settings_log,
                SettingsIcon.AppInfo => Resource.Drawable.ic_settings_app_info,
                SettingsIcon.TellAFriend => Resource.Drawable.ic_settings_tell_a_friend,
                SettingsIcon.ProfileLoggedIn => Resource.Drawable.ic_settings_profile_logged_in,
                SettingsIcon.ProfileLoggedOut => Resource.Drawable.ic_settings_profile_logged_out,
                SettingsIcon.SelectBravodex => Resource.Drawable.ic_settings_select_bravodex,
                SettingsIcon.RegisterBravodex => Resource.Drawable.ic_settings_register_bravodex,
                SettingsIcon.MeasuringUnits => Resource.Drawable.ic_settings_measuring_units,
                SettingsIcon.MeasuringOptions => Resource.Drawable.ic_settings_measuring_options,
                SettingsIcon.AppSettings => Resource.Drawable.ic_settings_app_settings,
                SettingsIcon.Developer => Resource.Drawable.ic_settings_developer,
                SettingsIcon.ThemeOptionsDefault => Resource.Drawable.ic_settings_theme_default,
                SettingsIcon.ThemeOptionsDark => Resource.Drawable.ic_settings_theme_dark,
                SettingsIcon.ThemeOptionsLight => Resource.Drawable.ic_settings_theme_light,
                SettingsIcon.Sort => Resource.Drawable.ic_settings_sort,
                SettingsIcon.Filter => Resource.Drawable.ic_settings_filter,
                _ => 0,
            };
            return id == 0 ? null : ContextCompat.GetDrawable(Application.Context, id);
        }
    }
}
