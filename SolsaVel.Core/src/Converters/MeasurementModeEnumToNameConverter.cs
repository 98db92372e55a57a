/*
 * Maps each measurement mode to its localised display name, giving an empty string for any mode
 * without a case; MeasurementModeStringToNameConverter reuses it for modes stored as text.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.Converters
{
    public class MeasurementModeEnumToNameConverter : MvxValueConverter<MeasurementMode, string>
    {
        protected override string Convert(MeasurementMode value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case MeasurementMode.Object:
                    return Localisation.Mode_Object;
                case MeasurementMode.Space:
                    return Localisation.Mode_Space;
                case MeasurementMode.HeightDifference:
                    // HeightDifference uses the Mode_Height resource, one of several cases where
                    // the resource name differs from the enum member, so look up a label here
                    // rather than by name.
                    return Localisation.Mode_Height;
                case MeasurementMode.Thickness:
                    return Localisation.Mode_Thickness;
                case MeasurementMode.CableRun:
                    // CableRun shows the pipe-run text (Mode_PipeRun), not a cable label.
                    return Localisation.Mode_PipeRun;
                case MeasurementMode.AngleBetweenLines:
                    return Localisation.Mode_Angle;
                case MeasurementMode.AngleBetweenSurfaces:
                    // AngleBetweenSurfaces maps to the incline-angle text, while AngleBetweenLines
                    // above takes the plain angle text.
                    return Localisation.Mode_InclineAngle;
                case MeasurementMode.HorizontalLevel:
                    return Localisation.Mode_Level;
                case MeasurementMode.HorizontalLevelAndDistance:
                    return Localisation.Mode_DistanceLevel;
                case MeasurementMode.VerticalLevel:
                    // Vertical modes use the plumb resources, and the horizontal modes above use
                    // the level resources.
                    return Localisation.Mode_Plumb;
                case MeasurementMode.VerticalLevelAndDistance:
                    return Localisation.Mode_DistancePlumb;
                case MeasurementMode.DigitalLevel:
                    return Localisation.Mode_DigitalLevel;
                case MeasurementMode.Gradient:
                    return Localisation.Mode_Gradient;
                case MeasurementMode.GradientAndDistance:
                    return Localisation.Mode_Grad_Dist;
                case MeasurementMode.RiseAndRun:
                    return Localisation.Mode_Rise_Run;
                case MeasurementMode.Rectangle:
                    // Rectangle and Draw2D show as the 2D-area and polygon labels, and Draw3D and
                    // Trace below as Mode_Points3D and Mode_Traj3D.
                    return Localisation.Mode_Area2D;
                case MeasurementMode.Draw2D:
                    return Localisation.Mode_Polygon;
                case MeasurementMode.Circle:
                    return Localisation.Mode_Circle;
                case MeasurementMode.Arc:
                    return Localisation.Mode_Arc;
                case MeasurementMode.Layout:
                    return Localisation.Mode_Layout;
                case MeasurementMode.Box:
                    return Localisation.Mode_Box3D;
                case MeasurementMode.Draw3D:
                    return Localisation.Mode_Points3D;
                case MeasurementMode.Trace:
                    return Localisation.Mode_Traj3D;
                case MeasurementMode.MultiPath:
                    return Localisation.Mode_MultiPath;
                case MeasurementMode.Target:
                    return Localisation.Mode_Target;
            }

            // With no default case, a mode missing from the switch, including a number not defined
            // in the enum, falls through to this empty string instead of throwing.
            return string.Empty;
        }
    }
}
