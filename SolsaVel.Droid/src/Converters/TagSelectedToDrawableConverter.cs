/*
 * Returns one of two drawable resources for a bool: the first id when true, the second when false.
 * It has no guard before the lookup, so every call loads a drawable through the application
 * context.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using SolsaVel.Core;
using MvvmCross.Converters;

namespace SolsaVel.Droid.Converters
{
    public class TagSelectedToDrawableConverter : MvxValueConverter<bool, Drawable>
    {
        protected override Drawable Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
			var background = value ? 2131165301 : 2131165553;
            return ContextCompat.GetDrawable(Application.Context, background);
        }
    }
}
