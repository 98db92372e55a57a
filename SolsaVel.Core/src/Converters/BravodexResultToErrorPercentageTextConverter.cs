/*
 * Formats the error percentage of a measurement result layer, and only when the result includes a
 * BravodexCompleteTool. Convert wraps the number in the localised error format and hides it for
 * results with a last-leg path outside Target mode, while ConvertValueOnly returns the bare number
 * without that mode check.
 */
using SolsaVel.Core.GarneRio.Models;
using MvvmCross.Converters;
using System;
using System.Globalization;
using ZalleVik;
using BravaFen;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.Converters
{
    public class BravodexResultToErrorPercentageTextConverter : MvxValueConverter<MeasurementResultLayer, string>
    {
        public string Convert(MeasurementResultLayer value) => Convert(value, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);

        public string ConvertValueOnly(MeasurementResultLayer value)
        {
            if (value == null)
                return string.Empty;

            if (value.Result != null && value.Result.HasToolOfType(typeof(BravodexCompleteTool)))
                return Units.LinearPercentageUnit.ConvertPlainText((value.Result.ErrorPercentage), false, false);

            return string.Empty;
        }

        protected override string Convert(MeasurementResultLayer value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            // A result with a last-leg path gives empty text unless the mode is Target; a null
            // Result passes this check through the null-conditional and is caught below.
            if (value.Result?.LastLegPath != null && value.Mode != MeasurementMode.Target)
                return string.Empty;

            // Error text appears only when the result has a BravodexCompleteTool.
            if (value.Result != null && value.Result.HasToolOfType(typeof(BravodexCompleteTool)))
                return String.Format(Localisation.Measurement_Result_Error_Format, Units.LinearPercentageUnit.ConvertPlainText((value.Result.ErrorPercentage), true, false));

            return string.Empty;
        }
    }
}
