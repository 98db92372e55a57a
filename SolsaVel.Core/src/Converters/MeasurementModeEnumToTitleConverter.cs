/*
 * Sorts a measurement mode into one of four home-screen titles using BravodexModesHelper checks.
 * The checks run in order, so a mode that matches more than one gets the first matching title, and
 * a mode that matches none gets the measure-and-draw title.
 */
using SolsaVel.Core.Helpers;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Strings;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters
{
    public class MeasurementModeEnumToTitleConverter : MvxValueConverter<MeasurementMode, string>
    {
        protected override string Convert(MeasurementMode value, Type targetType, object parameter, CultureInfo culture)
        {
            if (BravodexModesHelper.IsAngleMode(value))
                return Localisation.Home_Angles_Title;
            else if (BravodexModesHelper.IsGradientMode(value))
                return Localisation.Home_Gradients_Title;
            else if (BravodexModesHelper.IsDistanceMode(value))
                return Localisation.Home_MeasureOnly_Title;
            else
                return Localisation.Home_MeasureDraw_Title;
        }
    }
}
