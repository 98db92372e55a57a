/*
 * Binds a single BravodexWarning to a drawable chosen by its level. Tip, Warning and Error each
 * load their own drawable resource through the application context. A null warning, or any other
 * level, returns null.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using BravaFen;
using MvvmCross.Converters;

namespace SolsaVel.Droid.Converters
{
    public class BravodexWarningToGradientDrawableConverter : MvxValueConverter<BravodexWarning, Drawable>
    {
        protected override Drawable Convert(BravodexWarning value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            switch (value.Level)
            {
                case BravodexWarning.WarningLevel.Tip:
                    return ContextCompat.GetDrawable(Application.Context, 2131165287);
                case BravodexWarning.WarningLevel.Warning:
                    return ContextCompat.GetDrawable(Application.Context, 2131165289);
                case BravodexWarning.WarningLevel.Error:
                    return ContextCompat.GetDrawable(Application.Context, 2131165286);
            }

            return null;
        }
    }
}
