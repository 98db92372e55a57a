/*
 * Maps a bool to one of two drawable resources, one for true and one for false, loaded through the
 * application context.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using MvvmCross.Converters;

namespace SolsaVel.Droid.Converters
{
    public class TagCustomSelectedBackgroundDrawableConverter : MvxValueConverter<bool, Drawable>
    {
        protected override Drawable Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            var background = value ? 2131165587 : 2131165586;
            // Both resource ids are positive, so this branch is taken for either input.
            if (background > 0)
            {
                return ContextCompat.GetDrawable(Application.Context, background);
            }

            return null;
        }
    }
}
