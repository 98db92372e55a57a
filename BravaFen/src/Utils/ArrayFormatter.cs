/*
 * Writes double arrays as comma-separated text in the invariant culture, either into a new string
 * or onto an existing StringBuilder, with an optional numeric format string.
 */
using System.Globalization;
using System.Text;

namespace BravaFen.Utils
{
    internal static class ArrayFormatter
    {
        /// <summary>
        /// Every value, including the last, is followed by a comma, so {1.5, 2} gives "1.5,2,". A
        /// null or empty format falls back to the default ToString.
        /// </summary>
        internal static string FormatToString(double[] array, string formatStr = "")
        {
            StringBuilder sb = new StringBuilder();
            int numItems = array.Length;

            if (string.IsNullOrEmpty(formatStr))
            {
                for (int ii = 0; ii < numItems; ii++)
                {
                    sb.Append(array[ii].ToString(CultureInfo.InvariantCulture)).Append(',');
                }
            }
            else
            {

                for (int ii = 0; ii < numItems; ii++)
                {
                    sb.Append(array[ii].ToString(formatStr, CultureInfo.InvariantCulture)).Append(',');
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Produces the same text as FormatToString, appended to the caller's builder.
        /// </summary>
        internal static void AppendFormatted(ref StringBuilder sb, double[] array, string formatStr = "")
        {

            int numItems = array.Length;

            if (string.IsNullOrEmpty(formatStr))
            {
                for (int ii = 0; ii < numItems; ii++)
                {
                    sb.Append(array[ii].ToString(CultureInfo.InvariantCulture)).Append(',');
                }
            }
            else
            {

                for (int ii = 0; ii < numItems; ii++)
                {
                    sb.Append(array[ii].ToString(formatStr, CultureInfo.InvariantCulture)).Append(',');
                }
            }

        }
    }


}
