/*
 * Computes the extents of measurement geometry: the min and max of a chosen per-point value, 2D
 * plan rectangles, and 3D boxes for results, layer lists, targets and point lists. Most bounds
 * methods seed a min vector with float.MaxValue and a max vector with float.MinValue, then pass
 * both by ref through the private GetVisibleMinMax. That method picks which point list of each
 * path to read, based on the measurement mode and the path type. Where a layer index is taken, -1
 * means the base result plus every sub-layer, 0 means the base only, and n means the n-th
 * sub-layer counted from 1. The bounds methods log any exception and return a fixed fallback box
 * or rectangle instead of throwing.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Utilities;
using BravaFen;
using System.Drawing;
using System.IO;
using System.Numerics;
using static BravaFen.BravodexPath;

namespace SolsaVel.Core.Extensions
{
    public static class BravodexResultExtensions
    {
        /// <summary>
        /// True only for a non-null result that is not in Free3D projection and that either reports
        /// an area or is a closed shape.
        /// </summary>
        public static bool DisplayArea(this BravodexResult result) => result != null && result.ProjectionMode != ProjectionModeEnum.Free3D && ( result.HasArea || ( result.IsClosedShape ));

        /// <summary>
        /// Returns an empty list when the result or its Paths is null.
        /// </summary>
        public static List<BravodexPoint> GetAllPoints(this BravodexResult result) => result?.Paths?.SelectMany(x => x.m_Points)?.ToList() ?? new();

        /// <summary>
        /// Without a camera, each point's stored display projection (component 0) is used; with a
        /// camera, the point is projected and its X is used. Layer selection follows GetMinMax.
        /// </summary>
        public static (double Min, double Max) GetProjectedWidth(this MeasurementResult result, int layer = -1, Camera camera = null) => 
            camera == null ? result.GetMinMax(p => p.ProjXYZ_Display[0], layer) : result.GetMinMax(p => p.ToProjVector2(camera).X, layer);

        /// <summary>
        /// Uses the raw X coordinate XYZ[0] of each point, with no projection.
        /// </summary>
        public static (double Min, double Max) GetPhysicalWidth(this MeasurementResult result, int layer = -1) => result.GetMinMax(p => p.XYZ[0], layer);

        /// <summary>
        /// Scans the selected points with getVal. For example, values 2, 5 and -1 give (-1, 5). If
        /// no point is found, the seeds come back unchanged as (double.MaxValue, double.MinValue),
        /// so Min is greater than Max. No exception is caught here.
        /// </summary>
        private static (double Min, double Max) GetMinMax(this MeasurementResult result, Func<BravodexPoint, double> getVal, int layer = -1)
        {
            double vMin = double.MaxValue;
            double vMax = double.MinValue;
            if ( layer == -1 )
            {
                 var pts = result.Result.GetAllPoints();
                 foreach ( var p in pts )
                 {
                    if ( getVal(p) < vMin ) vMin = getVal(p);
                    if ( getVal(p) > vMax ) vMax = getVal(p);
                 }
                // With layer -1, every entry in Layers is scanned regardless of its visibility,
                // unlike the GetBounds overloads.
                foreach ( var r in result.Layers )
                {
                    var lpts = r.Result.GetAllPoints();
                    foreach ( var p in lpts )
                    {
                        if ( getVal(p) < vMin ) vMin = getVal(p);
                        if ( getVal(p) > vMax ) vMax = getVal(p);
                    }
                }
            }
            else
            {
                // Layer 0 is the base result and layer n maps to Layers[n - 1], so n must lie
                // between 1 and the layer count.
                var pts = ( layer == 0 ? result.Result.GetAllPoints() : result.Layers[ layer - 1 ].Result.GetAllPoints());
                foreach ( var p in pts )
                {
                    if ( getVal(p) < vMin ) vMin = getVal(p);
                    if ( getVal(p) > vMax ) vMax = getVal(p);
                }
            }
            return (vMin, vMax);
        }

        /// <summary>
        /// Uses only the X and Y of the 3D fold. The rectangle spans from the smallest to the
        /// largest visible X and Y. A null result gives a 1 by 1 rectangle at the origin.
        /// </summary>
        public static RectangleF GetPlanBounds(this BravodexResult result, MeasurementMode mode = MeasurementMode.MultiPath, int layer = -1)
        {
            try
            {
                if ( result == null ) return new RectangleF(0, 0, 1, 1);
                var MinValues = new System.Numerics.Vector3(float.MaxValue);
                var MaxValues = new System.Numerics.Vector3(float.MinValue);
                // Any layer below 1, including -1 and 0, takes in the base result's own paths.
                if ( layer < 1 )
                    result.GetVisibleMinMax(mode, ref MinValues, ref MaxValues);
                var subLayers = result?.GetSubLayers();
                // Sub-layers are numbered from 1, so layer 2 picks subLayers[1]. Layer -1 takes
                // them all, and layer 0 takes none.
                for ( int i = 0 ; i < subLayers?.Count ; i++ )
                {
                    if ( layer == -1 || layer == ( i+1 ) )
                    subLayers[ i ].GetVisibleMinMax(mode, ref MinValues, ref MaxValues);
                }
                return new RectangleF(MinValues.X, MinValues.Y, MaxValues.X - MinValues.X, MaxValues.Y - MinValues.Y);
            }
            catch ( Exception ex )
            {
                Logger.Singleton.Error(nameof(BravodexResultExtensions), $"Error calculating Bravodex Result Plan Bounds {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return new RectangleF(0, 0, 1, 1);
            }
        }

        /// <summary>
        /// The box always contains the origin, because the minima are capped at 0 and the maxima
        /// floored at 0. For example, X in 3..7 and Y in -2..4 gives a box at (0, -2, 0) of size
        /// (7, 6, 0). Z is always flat at zero.
        /// </summary>
        public static BoxF GetBounds(this List<Services.Models.Target.Target> targets)
        {
            try
            {
                if ( targets?.Any() != true ) return new BoxF(Vector3.Zero, Vector3.Zero);

                var minX = MathF.Min(0f, targets?.Min(x => x.X) ?? 0f);
                var minY = MathF.Min(0f, targets?.Min(x => x.Y) ?? 0f);
                var maxX = MathF.Max(0f, targets?.Max(x => x.X) ?? 0f);
                var maxY = MathF.Max(0f, targets?.Max(x => x.Y) ?? 0f);

                return new BoxF(minX, minY, 0f, maxX - minX, maxY - minY, 0f);
            }
            catch ( Exception ex )
            {
                Logger.Singleton.Error(nameof(BravodexResultExtensions), $"Error calculating Bounds for Targets {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return new BoxF(Vector3.Zero, Vector3.Zero);
            }
        }

        public static BoxF GetBounds(this List<SkiaLayerData> layers)
        {
            try
            {
                // A null or empty list gives a zero box at the origin.
                if ( layers?.Any() != true ) return new BoxF(Vector3.Zero, Vector3.Zero);

                var MinValues = new System.Numerics.Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var MaxValues = new System.Numerics.Vector3(float.MinValue, float.MinValue, float.MinValue);
                // Only visible layers are folded, each with its own Mode. If every layer is
                // hidden, the seeds stay in place and the box has a negative size.
                foreach ( var layer in layers?.Where(x => x.IsVisible) )
                    layer.Result.GetVisibleMinMax(layer.Mode, ref MinValues, ref MaxValues);
                return new BoxF(MinValues, MaxValues - MinValues);
            }
            catch ( Exception ex )
            {
                Logger.Singleton.Error(nameof(BravodexResultExtensions), $"Error calculating Bounds for Layers {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return new BoxF(Vector3.Zero, Vector3.Zero);
            }
        }

        public static BoxF GetBounds(this MeasurementResult result)
        {
            try
            {
                if ( result == null ) return new BoxF(Vector3.Zero, Vector3.Zero);

                // When the base and every layer are hidden, everything is included anyway, so a
                // fully hidden result still gets a box.
                var allHidden = !result.Visible && result.Layers.All(x => !x.Visible);

                var MinValues = new System.Numerics.Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var MaxValues = new System.Numerics.Vector3(float.MinValue, float.MinValue, float.MinValue);
                if ( result.Visible || allHidden )
                    result.Result.GetVisibleMinMax(result.Mode, ref MinValues, ref MaxValues);
                foreach ( var layer in result?.Layers?.Where(x => x.Visible || allHidden) ?? Enumerable.Empty<MeasurementResultLayer>() )
                    layer.Result.GetVisibleMinMax(layer.Mode, ref MinValues, ref MaxValues);
                return new BoxF(MinValues, MaxValues - MinValues);
            }
            catch ( Exception ex )
            {
                Logger.Singleton.Error(nameof(BravodexResultExtensions), $"Error calculating Bounds for Layers {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return new BoxF(Vector3.Zero, Vector3.Zero);
            }
        }

        /// <summary>
        /// Reads XYZ of every point directly, with no mode or visibility filter. A null or empty
        /// list gives BoxF.Empty rather than the zero box used by the other overloads.
        /// </summary>
        public static BoxF GetBounds(this List<BravodexPoint> points)
        {
            try
            {
                if ( points?.Any() != true ) return BoxF.Empty;

                Vector3 MinValues = new System.Numerics.Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 MaxValues = new System.Numerics.Vector3(float.MinValue, float.MinValue, float.MinValue);
                foreach ( var point in points )
                {
                    MinValues.X = Math.Min(MinValues.X, (float)point.XYZ[0]);
                    MinValues.Y = Math.Min(MinValues.Y, (float)point.XYZ[1]);
                    MinValues.Z = Math.Min(MinValues.Z, (float)point.XYZ[2]);
                    MaxValues.X = Math.Max(MaxValues.X, (float)point.XYZ[0]);
                    MaxValues.Y = Math.Max(MaxValues.Y, (float)point.XYZ[1]);
                    MaxValues.Z = Math.Max(MaxValues.Z, (float)point.XYZ[2]);
                }
                return new BoxF(MinValues, MaxValues - MinValues);
            }
            catch ( Exception ex )
            {
                Logger.Singleton.Error(nameof(BravodexResultExtensions), $"Error calculating Bounds for Layers {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return new BoxF(Vector3.Zero, Vector3.Zero);
            }
        }

        /// <summary>
        /// Selects the base and sub-layers like GetPlanBounds but keeps all three axes. A null
        /// result gives a zero box, while an exception gives a box of size one at the origin.
        /// </summary>
        public static BoxF GetBounds(this BravodexResult result, MeasurementMode mode = MeasurementMode.MultiPath, int layer = -1)
        {
            try
            {
                if ( result == null ) return new BoxF(Vector3.Zero, Vector3.Zero);

                var MinValues = new System.Numerics.Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var MaxValues = new System.Numerics.Vector3(float.MinValue, float.MinValue, float.MinValue);
                if ( layer < 1 )
                    result.GetVisibleMinMax(mode, ref MinValues, ref MaxValues);
                var subLayers = result?.GetSubLayers();

                for ( int i = 0 ; i < subLayers?.Count ; i++ )
                {
                    if ( layer == -1 || layer == (i+1) )
                    subLayers[ i ].GetVisibleMinMax(mode, ref MinValues, ref MaxValues);
                }
                return new BoxF(MinValues, MaxValues - MinValues);
            }
            catch ( Exception ex )
            {
                Logger.Singleton.Error(nameof(BravodexResultExtensions), $"Error calculating Bravodex Result 3D Bounds {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return new BoxF(Vector3.Zero, Vector3.One);
            }
        }

        /// <summary>
        /// Returns the raw min and max pair, with no box conversion and no exception handling. The
        /// result itself is handled like a layer, and hidden parts are skipped. If nothing visible
        /// has points, the float.MaxValue and float.MinValue seeds come back.
        /// </summary>
        public static (Vector3 Min, Vector3 Max) GetVisibleMinMax(this MeasurementResult result)
        {
            Vector3 MinValues = new(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 MaxValues = new(float.MinValue, float.MinValue, float.MinValue);

            GetLayerMinMaxValues(result, ref MinValues, ref MaxValues);
            // A null result or null Layers leads to an empty list here, so the loop does nothing.
            foreach ( var layer in result?.Layers ?? new() )
                GetLayerMinMaxValues(layer, ref MinValues, ref MaxValues);

            return (MinValues, MaxValues);
        }

        private static void GetLayerMinMaxValues(MeasurementResultLayer layer, ref Vector3 minValues, ref Vector3 maxValues)
        {
            // A null layer, or one whose Visible is not true, leaves the running min and max
            // untouched.
            if ( layer?.Visible != true ) return;
            layer.Result.GetVisibleMinMax(layer.Mode, ref minValues, ref maxValues);
        }

        /// <summary>
        /// Folds each path's points into the min and max passed by ref. Calls therefore accumulate
        /// across the base and its layers, and the order of calls does not change the outcome.
        /// Nothing is reset here, so the caller owns the seeding.
        /// </summary>
        private static void GetVisibleMinMax(this BravodexResult result, MeasurementMode mode, ref Vector3 minValues, ref Vector3 maxValues)
        {
            if ( result?.Paths?.Any() != true ) return;
            foreach ( var path in result?.Paths ?? new() )
            {
                List<BravodexPoint> points;
                // Target mode always reads m_PointsPause. Otherwise arcs and circles use
                // ArcPoints, traces and smooth traces use m_Points, walls use WallPoints, and any
                // other type uses m_PointsPause.
                if(mode == MeasurementMode.Target)
                    points = path.m_PointsPause; 
                else
                    points = path.PathType switch
                    {
                        BravodexPathType.Arc => path.ArcResult?.ArcPoints,
                        BravodexPathType.Trace => path.m_Points,
                        BravodexPathType.Wall => path.WallPoints,
                        BravodexPathType.SmoothTrace => path.m_Points,
                        BravodexPathType.Circle => path.ArcResult?.ArcPoints,
                        _ => path.m_PointsPause,
                    };

                // An arc or circle with no ArcResult yields null points, and that path is skipped
                // like an empty list.
                if ( points?.Any() != true ) continue;
                foreach ( var point in points )
                {
                    // Coordinates are stored as doubles and narrowed to float, so the bounds carry
                    // float precision.
                    minValues.X = Math.Min(minValues.X, (float)point.XYZ[0]);
                    minValues.Y = Math.Min(minValues.Y, (float)point.XYZ[1]);
                    minValues.Z = Math.Min(minValues.Z, (float)point.XYZ[2]);
                    maxValues.X = Math.Max(maxValues.X, (float)point.XYZ[0]);
                    maxValues.Y = Math.Max(maxValues.Y, (float)point.XYZ[1]);
                    maxValues.Z = Math.Max(maxValues.Z, (float)point.XYZ[2]);
                }
            }
        }
    }
}
