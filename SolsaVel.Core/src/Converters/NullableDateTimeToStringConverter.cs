/*
 * Formats an optional DateTime as text, using the culture-invariant formatting in both branches
 * and ignoring the binding's culture argument. A null value gives an empty string.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class NullableDateTimeToStringConverter : MvxValueConverter<DateTime?, string>
    {
        protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string parameter is used as the format string, for example "yyyy-MM-dd". Without
            // one, the default invariant format is used.
            if (parameter is string s)
            {
                return value.HasValue ? value.Value.ToString(s, CultureInfo.InvariantCulture) : string.Empty;
            }

            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }
    }
}
