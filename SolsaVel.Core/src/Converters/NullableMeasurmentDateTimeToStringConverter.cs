/*
 * Formats an optional measurement date for display. Without a DateToDisplay parameter it prints
 * the local short date. With one, it puts a localised opened, modified, created or autosaved label
 * before the relative text from GetTimeSinceDateReplacement.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Utilities;

namespace SolsaVel.Core.Converters
{
    public class NullableMeasurmentDateTimeToStringConverter : MvxValueConverter<DateTime?, string>
    {
        protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null culture leaves this null, and ToString(null) then uses DateTime's default
            // general format instead of a short date.
            var dateTimeFormatInfo = culture?.DateTimeFormat;

            if (!value.HasValue)
                return string.Empty;

            var measurementDate = value.Value;
            var dateToDisplay = DateToDisplay.Default;

            // Any parameter that is not a DateToDisplay, including null, returns the local short
            // date at once and skips the relative-time call.
            if(parameter is DateToDisplay)
            {
                dateToDisplay = (DateToDisplay)parameter;
            }
            else
            {
                return measurementDate.ToLocalTime().ToString(dateTimeFormatInfo?.ShortDatePattern);
            }

            var timeSinceDateReplacement = measurementDate.GetTimeSinceDateReplacement(dateTimeFormatInfo);

            switch (dateToDisplay)
            {
                case DateToDisplay.Opened:
                    return Localisation.Load_Measurement_Date_Opened + " " + timeSinceDateReplacement;
                case DateToDisplay.Modified:
                    return Localisation.Load_Measurement_Date_Modified + " " + timeSinceDateReplacement;
                case DateToDisplay.Created:
                    return Localisation.Load_Measurement_Date_Created + " " + timeSinceDateReplacement;
                case DateToDisplay.Autosave:
                    return Localisation.Load_Measurement_Date_Autosaved + " " + timeSinceDateReplacement;
                // Default, whether explicit or reached by an unlisted value, gives the same local
                // short date as the path without a parameter.
                case DateToDisplay.Default:
                default:
                    return measurementDate.ToLocalTime().ToString(dateTimeFormatInfo?.ShortDatePattern);
            }
        }
    }
}
