/*
 * Sorts nullable MeasurementMode values into the groups tested by the predicates and parses mode
 * names. It also converts between MeasurementMode and BravodexModes. Every predicate returns false
 * for a null mode. The two conversions are not inverses: several measurement modes share one
 * BravodexModes value, so a round trip can change the mode.
 */
using SolsaVel.Core.GarneRio.Models;
using BravaFen;
using System;

namespace SolsaVel.Core.Helpers
{
	public static class BravodexModesHelper
	{
		/// <summary>
		/// True for every non-null mode except Target.
		/// </summary>
		public static bool CanAutosave(MeasurementMode? mode)
		{
			return mode.HasValue && mode != MeasurementMode.Target;
		}

		public static bool IsDrawMode(MeasurementMode? mode)
		{
			// Union of the groups tested by IsAngleMode, IsDistanceMode, IsGradientMode,
			// IsFabSubMode and IsFloorplanMode; Box, CableRun, Layout, Rectangle and Target fall
			// outside it.
			return mode.HasValue && (IsAngleMode(mode) || IsDistanceMode(mode) || IsGradientMode(mode) || IsFabSubMode(mode) || IsFloorplanMode(mode));
		}

		public static bool IsLayerAndPathsMode(MeasurementMode? mode)
		{
			// Draw2D, Draw3D, Trace and MultiPath only.
			return mode.HasValue && (mode == MeasurementMode.Draw2D || mode == MeasurementMode.Draw3D || (mode == MeasurementMode.Trace || mode == MeasurementMode.MultiPath));
		}

		public static bool HasCanvasButtons(MeasurementMode? mode)
		{
			// No HasValue check is needed here because each called predicate already returns false
			// for null.
			return IsLayerAndPathsMode(mode) || IsDistanceMode(mode) || IsAngleMode(mode);
		}

		public static bool NeedsSnapXYTool(MeasurementMode? mode)
		{
			// True for any non-null mode outside the gradient, angle and distance groups, for
			// example Draw2D or Target; false for Gradient or Space.
			return mode.HasValue && !IsGradientMode(mode) && (!IsAngleMode(mode) && !IsDistanceMode(mode));
		}

		public static bool IsGradientMode(MeasurementMode? mode)
		{
			// Seven modes: Gradient, GradientAndDistance, RiseAndRun, and the horizontal and
			// vertical level modes with and without distance.
			return mode.HasValue && (mode == MeasurementMode.Gradient || mode == MeasurementMode.GradientAndDistance || (mode == MeasurementMode.RiseAndRun || mode == MeasurementMode.HorizontalLevel) || (mode == MeasurementMode.HorizontalLevelAndDistance || mode == MeasurementMode.VerticalLevel) || mode == MeasurementMode.VerticalLevelAndDistance);
		}

		public static bool IsEditableMode(MeasurementMode? mode)
		{
			// Excludes the angle and distance groups and Target; gradient modes and Circle, for
			// example, count as editable.
			return mode.HasValue && !IsAngleMode(mode) && (!IsDistanceMode(mode) && !IsTargetMode(mode));
		}

		public static bool IsTargetMode(MeasurementMode? mode)
		{
			return mode.HasValue && mode == MeasurementMode.Target;
		}

		public static bool IsFloorplanMode(MeasurementMode? mode)
		{
			return mode.HasValue && mode == MeasurementMode.Floorplan;
		}

		public static bool IsAngleMode(MeasurementMode? mode)
		{
			return mode.HasValue && (mode == MeasurementMode.AngleBetweenLines || mode == MeasurementMode.AngleBetweenSurfaces || mode == MeasurementMode.DigitalLevel);
		}

		public static bool IsDistanceMode(MeasurementMode? mode)
		{
			return mode.HasValue && ((mode == MeasurementMode.Object || mode == MeasurementMode.Space || mode == MeasurementMode.HeightDifference) || mode == MeasurementMode.Thickness);
		}

		public static bool IsCircleArcMode(MeasurementMode? mode)
		{
			return mode.HasValue && (mode == MeasurementMode.Circle || mode == MeasurementMode.Arc);
		}

		public static bool IsFabSubMode(MeasurementMode? mode)
		{
			// Covers the four modes of IsLayerAndPathsMode plus Circle and Arc.
			return mode.HasValue && (mode == MeasurementMode.Trace || mode == MeasurementMode.MultiPath || (mode == MeasurementMode.Draw2D || mode == MeasurementMode.Draw3D) || (mode == MeasurementMode.Circle || mode == MeasurementMode.Arc));
		}

		public static bool IsMeasurementMode(string s)
		{
			// Enum.TryParse is case-sensitive here and also accepts numeric strings such as "42"
			// even when no member has that value, so true only means the string parsed.
			return Enum.TryParse(s, out MeasurementMode result);
		}

		public static MeasurementMode? GetMeasurementMode(string s)
		{
			// Parses the same way as IsMeasurementMode; a null or unparseable string gives null.
			if (Enum.TryParse(s, out MeasurementMode result))
				return result;

			return null;
		}

		/// <summary>
		/// Several modes collapse onto one value: CableRun and Floorplan both give Piperun, and
		/// Trace, MultiPath and Target all give Trajectory3D. Any mode not listed falls back to
		/// Object.
		/// </summary>
		public static BravodexModes ToBravodexMode(this MeasurementMode mode)
		{
			switch (mode)
			{
				case MeasurementMode.AngleBetweenLines:
					return BravodexModes.AngleLines;
				case MeasurementMode.AngleBetweenSurfaces:
					return BravodexModes.AngleSurfaces;
				case MeasurementMode.Arc:
					return BravodexModes.Arc;
				case MeasurementMode.Box:
					return BravodexModes.Volume3D;
				case MeasurementMode.CableRun:
					return BravodexModes.Piperun;
				case MeasurementMode.Circle:
					return BravodexModes.Circle;
				case MeasurementMode.DigitalLevel:
					return BravodexModes.DigitalLevel;
				case MeasurementMode.Draw2D:
					return BravodexModes.Area2D;
				case MeasurementMode.Draw3D:
					return BravodexModes.Points3D;
				case MeasurementMode.Gradient:
					return BravodexModes.Gradient;
				case MeasurementMode.GradientAndDistance:
					return BravodexModes.GradientDist;
				case MeasurementMode.HeightDifference:
					return BravodexModes.HeightDiff;
				case MeasurementMode.HorizontalLevel:
					return BravodexModes.HLevel;
				case MeasurementMode.HorizontalLevelAndDistance:
					return BravodexModes.HLevelDist;
				case MeasurementMode.Layout:
					return BravodexModes.Layout;
				case MeasurementMode.Object:
					return BravodexModes.Object;
				case MeasurementMode.Rectangle:
					return BravodexModes.Polygon;
				case MeasurementMode.RiseAndRun:
					return BravodexModes.RiseRun;
				case MeasurementMode.Space:
					return BravodexModes.Space;
				case MeasurementMode.Thickness:
					return BravodexModes.Thickness;
				case MeasurementMode.Trace:
					return BravodexModes.Trajectory3D;
				case MeasurementMode.VerticalLevel:
					return BravodexModes.VLevel;
				case MeasurementMode.VerticalLevelAndDistance:
					return BravodexModes.VLevelDist;
				case MeasurementMode.Floorplan:
					return BravodexModes.Piperun;
				case MeasurementMode.MultiPath:
					return BravodexModes.Trajectory3D;
				case MeasurementMode.Target:
					return BravodexModes.Trajectory3D;
				default:
					return BravodexModes.Object;
			}
		}

		/// <summary>
		/// Each BravodexModes value maps back to a single mode, so Piperun always becomes Floorplan
		/// and Trajectory3D always becomes Trace. As a result, CableRun, MultiPath and Target do
		/// not survive a round trip through ToBravodexMode.
		/// </summary>
		public static MeasurementMode ToMeasurementMode(this BravodexModes mode)
		{
			switch (mode)
			{
				case BravodexModes.AngleLines:
					return MeasurementMode.AngleBetweenLines;
				case BravodexModes.AngleSurfaces:
					return MeasurementMode.AngleBetweenSurfaces;
				case BravodexModes.Arc:
					return MeasurementMode.Arc;
				case BravodexModes.Volume3D:
					return MeasurementMode.Box;
				case BravodexModes.Piperun:
					return MeasurementMode.Floorplan;
				case BravodexModes.Circle:
					return MeasurementMode.Circle;
				case BravodexModes.DigitalLevel:
					return MeasurementMode.DigitalLevel;
				case BravodexModes.Area2D:
					return MeasurementMode.Draw2D;
				case BravodexModes.Points3D:
					return MeasurementMode.Draw3D;
				case BravodexModes.Gradient:
					return MeasurementMode.Gradient;
				case BravodexModes.GradientDist:
					return MeasurementMode.GradientAndDistance;
				case BravodexModes.HeightDiff:
					return MeasurementMode.HeightDifference;
				case BravodexModes.HLevel:
					return MeasurementMode.HorizontalLevel;
				case BravodexModes.HLevelDist:
					return MeasurementMode.HorizontalLevelAndDistance;
				case BravodexModes.Layout:
					return MeasurementMode.Layout;
				case BravodexModes.Object:
					return MeasurementMode.Object;
				case BravodexModes.Polygon:
					return MeasurementMode.Rectangle;
				case BravodexModes.RiseRun:
					return MeasurementMode.RiseAndRun;
				case BravodexModes.Space:
					return MeasurementMode.Space;
				case BravodexModes.Thickness:
					return MeasurementMode.Thickness;
				case BravodexModes.Trajectory3D:
					return MeasurementMode.Trace;
				case BravodexModes.VLevel:
					return MeasurementMode.VerticalLevel;
				case BravodexModes.VLevelDist:
					return MeasurementMode.VerticalLevelAndDistance;
				// Any BravodexModes value not listed above maps to Object, the same fallback
				// ToBravodexMode uses.
				default:
					return MeasurementMode.Object;
			}
		}
	}
}
