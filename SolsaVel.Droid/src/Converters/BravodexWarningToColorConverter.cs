/*
 * Binds a BravodexWarning to a color read from app resources according to its level. It returns
 * Transparent for a null value, when BravodexWarningUtilities.ShowTip(value, false) returns false,
 * or when the level is not Tip, Warning or Error.
 */
using System;
using System.Globalization;
using SolsaVel.Core.Utilities;
using BravaFen;
using MvvmCross.Converters;
using Android.Graphics;
using Android.App;
using AndroidX.Core.Content;

namespace SolsaVel.Droid.Converters
{
    public class BravodexWarningToColorConverter : MvxValueConverter<BravodexWarning, Color>
    {
        protected override Color Convert(BravodexWarning value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Color.Transparent;
            }

            // This check runs before the level switch, so it can blank a warning of any level, not
            // just a Tip.
            if (!BravodexWarningUtilities.ShowTip(value, false))
            {
                return Color.Transparent;
            }

            switch (value.Level)
            {
                // Colors are resolved through the application context with ContextCompat, so
                // converting needs no activity.
                case BravodexWarning.WarningLevel.Tip:
                    return new Color(ContextCompat.GetColor(Application.Context, 2131034170));
                case BravodexWarning.WarningLevel.Warning:
                    return new Color(ContextCompat.GetColor(Application.Context, 2131034172));
                case BravodexWarning.WarningLevel.Error:
                    return new Color(ContextCompat.GetColor(Application.Context, 2131034168));
            }

            return Color.Transparent;
        }
    }
}
