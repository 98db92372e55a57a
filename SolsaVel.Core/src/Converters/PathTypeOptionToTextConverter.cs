/*
 * Turns a PathTypeOption into its localised display name. A public one-argument overload lets code
 * outside data binding get the same text.
 */
using System;
using System.Globalization;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Strings;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class PathTypeOptionToTextConverter : MvxValueConverter<PathTypeOption, string>
    {
        /// <summary>
        /// Delegates to the binding overload with a null parameter and the current culture; the
        /// conversion never reads the target type.
        /// </summary>
        public string Convert(PathTypeOption value)
        {
            return Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
        }

        protected override string Convert(PathTypeOption value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case PathTypeOption.Points:
                    return Localisation.Path_Type_Points;

                case PathTypeOption.LastUsed:
                    return Localisation.Path_Type_LastUsed;

                case PathTypeOption.Dot2Dot:
                    return Localisation.Path_Type_Dot2Dot;

                case PathTypeOption.StraightLine:
                    return Localisation.Path_Type_Straight;

                case PathTypeOption.LastLeg:
                    return Localisation.Path_Type_LastLeg;

                case PathTypeOption.Trace:
                // Trace and SmoothTrace share one label, so the two cannot be told apart from this
                // text.
                case PathTypeOption.SmoothTrace:
                    return Localisation.Path_Type_Trace;

                case PathTypeOption.Arc:
                    return Localisation.Path_Type_Arc;

                case PathTypeOption.Circle:
                    return Localisation.Path_Type_Circle;

                case PathTypeOption.Null:
                    return Localisation.Path_Type_Null;

                case PathTypeOption.Wall:
                    return Localisation.Path_Type_Wall;

                // Any option not listed here falls back to the short not-applicable text.
                default:
                    return Localisation.Common_Not_Applicable_Short;
            }
        }
    }
}
