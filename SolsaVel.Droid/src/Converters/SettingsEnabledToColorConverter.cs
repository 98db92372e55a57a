// Text colour of a settings label: the theme's text colour when enabled, grey when disabled.
using System;
using System.Globalization;
using Android.App;
using Android.Graphics;
using AndroidX.Core.Content;
using MvvmCross.Converters;

namespace SolsaVel.Droid.Converters
{
    public class SettingsEnabledToColorConverter : MvxValueConverter<bool, Color>
    {
        protected override Color Convert(bool value, Type targetType, object parameter, CultureInfo culture)
            => value ? new Color(ContextCompat.GetColor(Application.Context, Resource.Color.text)) : Color.Gray;
    }
}
