using System;
using System.Globalization;

namespace SolsaVel.Core.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Allows to compare NULLABLE DateTime's. If one is null it will return too other, if both are null, it will return null
        /// </summary>
        /// <param name="a"> First date</param>
        /// <param name="b"> Second date</param>
        /// <returns>The higher DateTime value</returns>
        public static DateTime? Max(DateTime? a, DateTime? b)
        {
            // A null is ignored rather than treated as smallest. Equal values return b.
            if (!a.HasValue && !b.HasValue) return null;
            if (!a.HasValue && b.HasValue) return b;
            if (a.HasValue && !b.HasValue) return a;
            return (a.Value > b.Value) ? a : b;
        }

        public static string GetTimeSinceDateReplacement(this DateTime dateToUse, DateTimeFormatInfo cultureFormat)
        {
            // DateTime.Today is local, so the value is made local before comparing dates.
            // ToLocalTime treats an Unspecified kind as UTC.
            var utcDateTime = dateToUse.ToLocalTime();
            var onlyDay = utcDateTime.Date;

            var currentDate = DateTime.Today;
            if (onlyDay == currentDate)
                return Core.Strings.Localisation.Measurement_Date_Today + " " + utcDateTime.ToString(cultureFormat.ShortTimePattern);

            if (onlyDay == currentDate.AddDays(-1))
                return Core.Strings.Localisation.Measurement_Date_Yesterday + " " + utcDateTime.ToString(cultureFormat.ShortTimePattern);

            // Within the last seven days shows date and time, older shows date only. For example,
            // with today the 10th, the 3rd shows a time and the 2nd does not. Future dates also
            // pass this test.
            if (onlyDay >= currentDate.AddDays(-7))
                return onlyDay.ToString(cultureFormat.ShortDatePattern) + " " + utcDateTime.ToString(cultureFormat.ShortTimePattern);

            return onlyDay.ToString(cultureFormat.ShortDatePattern);
        }
    }
}
