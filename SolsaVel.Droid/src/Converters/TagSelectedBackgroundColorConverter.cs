/*
 * Gives a selected tag a background color from a color resource and an unselected tag Transparent,
 * so only true colors the background.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Android.Graphics;
using Android.App;
using AndroidX.Core.Content;

namespace SolsaVel.Droid.Converters
{
    public class TagSelectedBackgroundColorConverter : MvxValueConverter<bool, Color>
    {
        protected override Color Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!value)
            {
                return Color.Transparent;
            }
            else
            {
                // The color is looked up through the application context on every call rather than
                // cached.
                return new Color(ContextCompat.GetColor(Application.Context, 2131034291));
            }
        }
    }
}
