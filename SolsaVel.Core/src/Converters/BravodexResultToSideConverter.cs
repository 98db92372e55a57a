using SolsaVel.Core.SkiaLib;
using BravaFen;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Takes a BravodexResult and a double, and returns a string of whichever length at this point is the same.
    /// </summary>
    public class BravodexResultToSideConverter : MvxValueConverter<BravodexResult, string>
    {
        // Parameter is an object[]
        // [0] = double length
        // [1] = BravodexLengthAndZ
        // [2] = true to use dm for Z and paths
        // [3] = true to use inches
        // [4] = is int for point index
        protected override string Convert(BravodexResult value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameter must be an object[] of exactly five items with these exact types. A boxed
            // float in [0] or a long in [4] fails the match. Any mismatch throws
            // ArgumentException.
            if (parameter is object[] args && args.Length == 5 && args[0] is double length && args[1] is BravodexLengthAndZ lengthAndZ
                && args[2] is bool useDm && args[3] is bool useInches && args[4] is int pointIndex)
            {
                // Plan projection shows only the plan length. Other modes also pass the given
                // length and the Z value.
                if (value.ProjectionMode == ProjectionModeEnum.PlanView)
                    return SkiaLibUtils.GetLengthText(lengthAndZ.Length, useDm, useInches, pointIndex);
                
                return SkiaLibUtils.GetLengthText(lengthAndZ.Length, length, lengthAndZ.Z, useDm, useInches, pointIndex);
            }

            throw new ArgumentException("BravodexResultToSideConverter - parameters were invalid.");
        }
    }
}
