/*
 * Sets tag text color from a selection flag: Black when false, White when true. It needs no
 * resource lookup and no context.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Android.Graphics;
using Android.App;
using AndroidX.Core.Content;

namespace SolsaVel.Droid.Converters
{
    public class TagSelectedTextColorConverter : MvxValueConverter<bool, Color>
    {
        protected override Color Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!value)
            {
                return Color.Black;
            }
            else
            {
                return Color.White;
            }
        }
    }
}
