/*
 * Turns a bool into a fixed color, Black for false and White for true. It uses no Android context
 * or resources.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Android.Graphics;

namespace SolsaVel.Droid.Converters
{
    public class TagSelectedToColorConverter : MvxValueConverter<bool, Color>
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
