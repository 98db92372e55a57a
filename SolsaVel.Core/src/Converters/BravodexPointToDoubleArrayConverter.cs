/*
 * Picks which coordinates of a point to draw, chosen by a ProjectionModeEnum passed as the
 * converter parameter; a missing parameter, a parameter of another type or an unlisted mode
 * returns null.
 */
using SolsaVel.Core.GarneRio.Models;
using MvvmCross.Converters;
using System;
using System.Globalization;
using BravaFen;

namespace SolsaVel.Core.Converters
{
    public class BravodexPointToDoubleArrayConverter : MvxValueConverter<BravodexPoint, double[]>
    {
        protected override double[] Convert(BravodexPoint value, Type targetType, object parameter, CultureInfo culture)
        {
            if(parameter is ProjectionModeEnum projectionMode)
            {
                switch (projectionMode)
                {
                    case ProjectionModeEnum.BestFitPlane:
                        // Best-fit-plane mixes sources: X and Y come from the projected
                        // coordinates and Z from the raw XYZ, in a new three-element array.
                        return new[] { value.ProjXYZ[0], value.ProjXYZ[1], value.XYZ[2] };
                    case ProjectionModeEnum.PlanView:
                        return value.ProjXYZ;
                    case ProjectionModeEnum.Free3D:
                        return value.XYZ;
                    default:
                        break;
                }
            }

            return null;
        }
    }
}
