/*
 * Formats a notification count for a badge, clamping it to the range 0 to 99.
 */
using System.Globalization;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class NotificationCountToTextConverter : MvxValueConverter<int, string>
    {
        protected override string Convert(int value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // For example, 150 shows as "99" and -2 as "0".
            if (value > 99) return "99";
            if (value < 0) return "0";

            return value.ToString();
        }
    }
}
