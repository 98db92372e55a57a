/*
 * Converts a mode name stored as text into its localised display name by parsing it to
 * MeasurementMode and passing it to an enum converter instance.
 */
using System;
using System.Globalization;
using System.Text;
using MvvmCross.Converters;
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.Converters
{
    public class MeasurementModeStringToNameConverter : MvxValueConverter<string, string>
    {
        private readonly MeasurementModeEnumToNameConverter _enumConverter = new MeasurementModeEnumToNameConverter();

        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text that fails to parse gives an empty string. Enum.TryParse matches names
            // case-sensitively and also accepts numeric strings.
            if (Enum.TryParse(value, out MeasurementMode mode))
            {
                return _enumConverter.Convert((object)mode, targetType, parameter, culture) as string;
            }
            return string.Empty;
        }
    }
}
