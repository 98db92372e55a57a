/*
 * Turns a path type into its localised display label, both for data binding and through a public
 * overload that code can call directly.
 */
using System;
using System.Globalization;
using SolsaVel.Core.Strings;
using MvvmCross.Converters;
using BravaFen;
using static BravaFen.BravodexPath;

namespace SolsaVel.Core.Converters
{
    public class BravodexPathTypeToTextConverter : MvxValueConverter<BravodexPathType, string>
    {
        /// <summary>
        /// The public overload passes string as the target type, no parameter and the current
        /// culture, and the protected method ignores all three, so the label depends only on the
        /// value.
        /// </summary>
        public string Convert(BravodexPathType value) => Convert(value, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);

        protected override string Convert(BravodexPathType value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case BravodexPathType.Dot2Dot:
                    return Localisation.Path_Type_Dot2Dot;
                case BravodexPathType.StraightLine:
                    return Localisation.Path_Type_Straight;
                case BravodexPathType.LastLeg:
                    return Localisation.Path_Type_LastLeg;
                // Trace and SmoothTrace share one label, so the two cannot be told apart from the
                // text alone.
                case BravodexPathType.Trace:
                case BravodexPathType.SmoothTrace:
                    return Localisation.Path_Type_Trace;
                case BravodexPathType.Arc:
                    return Localisation.Path_Type_Arc;
                case BravodexPathType.Circle:
                    return Localisation.Path_Type_Circle;
                case BravodexPathType.Null:
                    return Localisation.Path_Type_Null;
                case BravodexPathType.Wall:
                    return Localisation.Path_Type_Wall;
                case BravodexPathType.PointsPath:
                    return Localisation.Path_Type_Points;
                // Any type not listed above falls back to the short not-applicable text instead of
                // throwing.
                default:
                    return Localisation.Common_Not_Applicable_Short;
            }
        }
    }
}
