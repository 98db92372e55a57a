/*
 * Builds triangulated surfaces from a measurement result and derives contour layers from them.
 * GetSurfaces gathers elevation points from the visible points paths. For each visible result or
 * layer flagged as a perimeter result, it builds a surface whose outline comes from
 * GetPerimeterPoints. GetPerimeterPoints walks the result's paths in order and appends outline
 * points by path type, thinning traces and arcs and trimming the vertex shared by consecutive
 * segments. GetContours picks one contour step for all surfaces from their combined height range
 * and returns one layer per surface with lines, perimeter, area and cut volume.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using BravaFen;
using BravaFen.Delaunay;

namespace SolsaVel.Core.Extensions;

public static class BravodexSurfaceExtensions
{
    /// <summary>
    /// Candidate contour intervals in ascending order; GetContours picks one value from the table
    /// that matches the units setting.
    /// </summary>
    static float[] MetricContourSteps = [0.02f, 0.05f, 0.1f, 0.2f, 0.5f, 1.0f, 2f, 5f, 10f, 15f, 20f, 25f, 50f];
    static float[] ImperialContourSteps = [0.0254f, 0.0508f, 0.0762f, 0.1524f, 0.3048f, 0.6096f, 0.9144f,
        1.8288f, 3.048f, 4.572f, 6.096f, 9.144f, 15.24f, 30.48f];

    /// <summary>
    /// When perimeterOnly is true no elevation points are collected, so each surface is built from
    /// its outline points alone. Failures are logged rather than thrown, and the caller gets
    /// whatever surfaces were added before the failure.
    /// </summary>
    public static List<BravodexSurface> GetSurfaces(this MeasurementResult result, bool perimeterOnly = false)
    {
        var surfaces = new List<BravodexSurface>();
        try
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<BravodexPoint> listPoints = [];
            if (!perimeterOnly)
            {
                // Main Results
                if (result.Visible)
                    listPoints.AddRange(result.Result.Paths.Where(x => x.PathType == BravodexPath.BravodexPathType.PointsPath).SelectMany(x => x.m_PointsPause));

                // Layers
                foreach (var layer in result.Layers.Where(layer => layer.Visible))
                    listPoints.AddRange(layer.Result.Paths.Where(x => x.PathType == BravodexPath.BravodexPathType.PointsPath).SelectMany(x => x.m_PointsPause));
            }

            // Every surface is handed the same combined elevation list, which includes points from
            // the main result and from all visible layers.
            if (result.Visible && result.Result.IsPerimeterResult)
                surfaces.Add(result.Result.GetSurface(listPoints));

            foreach (var layer in result.Layers.Where(layer => layer.Visible && layer.Result.IsPerimeterResult))
                surfaces.Add(layer.Result.GetSurface(listPoints));

            // Filter out null surfaces. Those are invalid for some reason.
            surfaces.RemoveAll(x => x == null);

            Logger.Singleton.Info("BravodexResultExtensions", $"Triangulated Point data in {watch.ElapsedMilliseconds}ms");
            watch.Restart();
        }
        catch (Exception exception)
        {
            Logger.Singleton.Error(nameof(MeasurementResultExtensions), $"Error building surfaces {exception.Message}");
            Logger.Singleton.LogSilentException(exception);
        }

        return surfaces;
    }

    /// <summary>
    /// Returns null instead of throwing when the outline or surface cannot be built; GetSurfaces
    /// drops those nulls. A null elevation list is treated as empty.
    /// </summary>
    public static BravodexSurface GetSurface(this BravodexResult result, List<BravodexPoint> elevationPoints)
    {
        try
        {
            elevationPoints ??= [];

            // Gather up all the points used to calculate the perimeter of this shape
            var perimeterPoints = result.GetPerimeterPoints();

            // Create surface
            return new BravodexSurface(perimeterPoints, elevationPoints);
        }
        catch (Exception e)
        {
            Logger.Singleton.Error("BravodexResultExtensions", $"Failed to generate surface {e.Message}");
            Logger.Singleton.LogSilentException(e);
            return null;
        }
    }

    public static List<MeasurementContourLayer> GetContours(this MeasurementResult result, out float stepSize)
    {
        var contours = new List<MeasurementContourLayer>();
        try
        {
            bool metric = MeasuringUnitsSettings.MetricSelected;

            var surfaces = result.GetSurfaces();
            // With no surfaces this throw lands in the catch block, so the caller gets an empty
            // list and stepSize 0.
            if (surfaces?.Any() != true)
                throw new InvalidDataException("Surface generated but no triangulation points.");

            // Calculate step size
            const int targetSteps = 10;
            // Aims for about ten contour bands over the full height range of all surfaces
            // together. Example: Z from 2.0 to 5.7 gives preciseStep 0.37, so the metric table
            // yields 0.2 and the imperial table 0.3048.
            float minExtent = surfaces.Min(x => x.SurfaceBounds.Minimums.Z);
            float maxExtent = surfaces.Max(x => x.SurfaceBounds.Maximums.Z);
            float preciseStep = (maxExtent - minExtent) / targetSteps;

            // Find contour line step size
            float[] contourSteps = metric ? MetricContourSteps : ImperialContourSteps;
            // Takes the largest table step not above preciseStep. A range too flat for any entry
            // falls back to the smallest step, so preciseStep 0.001 gives 0.02 in the metric
            // table.
            stepSize = contourSteps.Any(x => x <= preciseStep) ? contourSteps.Where(x => x <= preciseStep).Max() : contourSteps.Min();

            foreach (var surface in surfaces)
            {
                // A surface without triangles still gets an empty layer, so the result keeps
                // exactly one layer per surface, in surface order.
                if (surface?.TrianglePoints == null || !surface.TrianglePoints.Any())
                {
                    contours.Add(new MeasurementContourLayer(null, null, 0, 0));
                    continue;
                }

                var contourLines = surface.CalculateContourLines(stepSize);
                // Keeps only lines with more than two points whose start and end compare unequal;
                // every other line is dropped.
                var contourLinesNoArtifacts = contourLines?.Where(x => x.Points?.Count > 1 && x.Start != x.End && x.Points?.Count > 2).ToList();
                // Volume is measured against the lowest Z of all surfaces rather than this
                // surface's own minimum, so every layer uses a common base.
                var volume = surface.CalculateVolume(minExtent, CancellationToken.None);
                contours.Add(new MeasurementContourLayer(contourLinesNoArtifacts, surface.GetPerimeter(), surface.SurfaceArea, volume.CutVolume));
            }
        }
        catch (Exception exception)
        {
            Logger.Singleton.Error("BravodexResultExtensions", $"Error generating contours {exception.Message}");
            Logger.Singleton.LogSilentException(exception);
            // stepSize is reset here even if it was already chosen, and contours may still hold
            // layers added before the failure.
            stepSize = 0;
        }

        return contours;
    }

    /// <summary>
    /// A null result yields an empty outline. Path types without a case below, such as points
    /// paths, add nothing.
    /// </summary>
    private static List<BravodexPoint> GetPerimeterPoints(this BravodexResult result)
    {
        List<BravodexPoint> listPoints = [];
        if (result == null)
        {
            return listPoints;
        }

        foreach (var path in result.Paths)
        {
            switch (path.PathType)
            {
                case BravodexPath.BravodexPathType.Trace:
                    BuildPerimeterFromTrace(path, listPoints);
                    break;

                case BravodexPath.BravodexPathType.Arc:
                case BravodexPath.BravodexPathType.Circle:
                    BuildPerimeterFromArc(path, listPoints);
                    break;

                case BravodexPath.BravodexPathType.Wall:
                    BuildPerimeterFromWall(path, listPoints);
                    break;

                case BravodexPath.BravodexPathType.Dot2Dot:
                case BravodexPath.BravodexPathType.StraightLine:
                case BravodexPath.BravodexPathType.LastLeg:
                    // Only Default points form the outline. The first one is dropped when it
                    // repeats the last point already collected.
                    var pPoints = path.m_PointsPause.FindAll(x => x.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                    pPoints.TrimDuplicateFirst(listPoints);
                    listPoints.AddRange(pPoints);
                    break;
            }
        }

        return listPoints;
    }

    /// <summary>
    /// Default points act as anchors and are always kept. Flight points between two anchors are
    /// thinned using the count GetTracePerimeterNumPoints returns for that stretch's walked length
    /// and straight span. The points that are kept get a Z interpolated between the anchors. Points
    /// before the first anchor or after the last are never emitted.
    /// </summary>
    private static void BuildPerimeterFromTrace(BravodexPath path, List<BravodexPoint> listPoints)
    {
        List<BravodexPoint> listPathPoints = [];
        int lastStartIndex = -1;
        BravodexPoint lastStartPoint = path.FirstPoint;
        BravodexPoint lastPoint = lastStartPoint;
        float lastTraceLength = 0;
        int numPointsSinceLastStartPoint = 0;
        for (int i = 0; i < path.m_Points.Count; i++)
        {
            BravodexPoint point = path.m_Points[i];
            if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
            {
                if (lastStartIndex == -1)
                {
                    // This is the first start point found so we can not do anything with it
                }
                else
                {
                    // This is subsequent start point
                    float firstLength = (lastStartPoint.XYZ.ToVector3() - point.XYZ.ToVector3()).Length(); // feet
                    float secondLength = (lastPoint.XYZ.ToVector3() - point.XYZ.ToVector3()).Length(); // feet
                    // lastTraceLength now holds the walked length from the previous anchor to this
                    // one, while firstLength is the straight distance between them.
                    lastTraceLength += secondLength;
                    int numPoints = BravodexSurface.GetTracePerimeterNumPoints(lastTraceLength, firstLength);
                    int drawStep = 1;
                    // Example: 12 flight points and numPoints 3 give drawStep round(12 / 4) = 3,
                    // so offsets 3, 6, 9 and 12 are kept. When numPoints covers all flight points,
                    // drawStep stays 1 and every point is kept.
                    if (numPoints < numPointsSinceLastStartPoint)
                        drawStep = (int)Math.Round((float)numPointsSinceLastStartPoint / (numPoints + 1));

                    int currDrawIdx = drawStep;
                    double startShift = point.XYZ[2] - lastStartPoint.XYZ[2]; // meters
                    float spannedCount = i - lastStartIndex;
                    for (int j = lastStartIndex + 1; j < i; j++)
                    {
                        --currDrawIdx;
                        if (currDrawIdx <= 0)
                        {
                            // Compute Z
                            double dZ = lastStartPoint.XYZ[2] + (startShift * (j - lastStartIndex) / spannedCount);
                            double[] copyXYZ = { path.m_Points[j].XYZ[0], path.m_Points[j].XYZ[1], dZ };
                            listPathPoints.Add(new BravodexPoint(copyXYZ, BravodexPoint.BravodexPointTypeEnum.Default, 0));
                            currDrawIdx = drawStep;
                        }
                    }
                }

                // Resets the per-stretch counters so the next anchor measures only from this
                // point.
                lastStartIndex = i;
                lastTraceLength = 0;
                numPointsSinceLastStartPoint = 0;
                lastStartPoint = point;
                listPathPoints.Add(point);
            }
            else if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint)
            {
                float secondLength = (lastPoint.XYZ.ToVector3() - point.XYZ.ToVector3()).Length(); // feet
                lastTraceLength += secondLength;
                numPointsSinceLastStartPoint++;
            } // else if End do nothing
            lastPoint = point;
        }

        listPathPoints.TrimDuplicateFirst(listPoints);
        listPoints.AddRange(listPathPoints);
    }

    /// <summary>
    /// Samples the arc down to a count scaled by its radius, always keeping the first and last
    /// points. Nothing is added when the arc has no points.
    /// </summary>
    private static void BuildPerimeterFromArc(BravodexPath path, List<BravodexPoint> listPoints)
    {
        var arc = path.ArcResult;
        if (arc?.ArcPoints?.Any() != true) return;

        List<BravodexPoint> listPathPoints = [];
        int arcPointsCount = path.ArcResult.ArcPoints.Count;
        double radiusFeet = path.ArcResult.Radius;
        // Arcs with smaller radius require more points, radius in feet
        int pointsAdjustment = radiusFeet switch
        {
            <= 2 => 6,
            <= 4 => 3,
            <= 6 => 2,
            _ => 1
        };
        // At least two points are kept. Example: 50 arc points with radius 3 give adjustment 3 and
        // target ceil(50 / 3) = 17, leaving 15 for the interior.
        int targetPointCount = (int)Math.Ceiling((float)arcPointsCount / pointsAdjustment);
        if (targetPointCount < 2) targetPointCount = 2;
        int remainingPoints = targetPointCount - 2; // First and Last take up 2

        listPathPoints.Add(new BravodexPoint(path.ArcResult.ArcPoints.First().XYZ, BravodexPoint.BravodexPointTypeEnum.Default, 0));

        if (remainingPoints > 0)
        {
            // remainingPoints never exceeds arcPointsCount - 2, so stepSize is at least 1.
            // Continuing the example: stepSize 48 / 15 = 3, gap 0, balancePeak 3 and startIndex 2.
            // Indices 2, 5, ..., 47 are taken, giving 16 interior points, one more than targeted.
            int stepSize = (arcPointsCount - 2) / remainingPoints;
            int evaluableCount = arcPointsCount - 2;
            int gap = evaluableCount % stepSize;
            int balancePeak = stepSize - gap;
            int startIndex = (balancePeak + 1) / 2;
            if (startIndex == 0) startIndex = 1; // Dont intake the first point

            for (int i = startIndex; i < arcPointsCount - 1; i += stepSize) // Stop index at arc - 1, to avoid taking the last point, as we add the last separately
                listPathPoints.Add(new BravodexPoint(path.ArcResult.ArcPoints[i].XYZ, BravodexPoint.BravodexPointTypeEnum.Default, 0));
        }

        listPathPoints.Add(new BravodexPoint(path.ArcResult.ArcPoints.Last().XYZ, BravodexPoint.BravodexPointTypeEnum.Default, 0));
        listPathPoints.TrimDuplicateFirst(listPoints);
        listPoints.AddRange(listPathPoints);
    }

    /// <summary>
    /// The first self-trim drops a closed wall's opening point when its last point matches it; a
    /// single-point wall becomes empty this way. The second trim compares against the outline
    /// collected so far.
    /// </summary>
    private static void BuildPerimeterFromWall(BravodexPath path, List<BravodexPoint> listPoints)
    {
        var pPoints = path.WallPoints.Select(x => new BravodexPoint(x.XYZ, BravodexPoint.BravodexPointTypeEnum.Default, 0)).ToList();
        pPoints.TrimDuplicateFirst();
        pPoints.TrimDuplicateFirst(listPoints);
        listPoints.AddRange(pPoints);
    }

    private static void TrimDuplicateFirst(this List<BravodexPoint> points) => TrimDuplicateFirst(points, points);

    /// <summary>
    /// Removes the first element of points when it matches the last element of other within 0.0001
    /// on each of X, Y and Z. If either list is empty, nothing changes.
    /// </summary>
    private static void TrimDuplicateFirst(this List<BravodexPoint> points, List<BravodexPoint> other)
    {
        if (points.Count <= 0 || other.Count <= 0) return;

        var firstPoint = points.First();
        var lastPoint = other.Last();
        const float epsilon = 0.0001f;

        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(firstPoint.XYZ[i] - lastPoint.XYZ[i]) >= epsilon)
                return; // No match, do nothing
        }
        // Match found remove first
        points.RemoveAt(0);
    }
}
