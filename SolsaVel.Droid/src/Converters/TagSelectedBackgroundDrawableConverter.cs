/*
 * Maps a bool to one of two drawable resources loaded through the application context. The first
 * id is used for true and the second for false.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using Android.App;

namespace SolsaVel.Droid.Converters
{
    public class TagSelectedBackgroundDrawableConverter : MvxValueConverter<bool, Drawable>
    {
        protected override Drawable Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            var background = value ? 2131165585 : 2131165584;
            // Both ids are positive constants, so a drawable is looked up for either value and the
            // null return is not reached.
            if (background > 0)
            {
                return ContextCompat.GetDrawable(Application.Context, background);
            }

            return null;
        }
    }
}
