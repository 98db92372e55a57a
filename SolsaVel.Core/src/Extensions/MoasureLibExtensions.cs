/*
 * Classifies BravodexPoint instances by their point type and extrapolation flag, and uses those
 * checks to decide which points bound an edge of a BravodexPath. Every check goes through a
 * null-conditional access, so a null point compares unequal to every enum value and yields false.
 * IsEdgePoint and IsEdgeEndPoint pick a check for each path type. EdgePoints picks the list a path
 * type keeps its edge points in, and EdgeStartPoint and EdgeEndPoint scan a list outward from an
 * index for the nearest point that is neither an arc point nor a flight point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaFen;

namespace SolsaVel.Core.Extensions;

public static class MoasureLibExtensions
{
    public static bool IsIgnorePoint(this BravodexPoint point)
    {
        return point?.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
    }

    public static bool IsDefaultPoint(this BravodexPoint point)
    {
        return point?.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default;
    }

    public static bool IsDefaultPointOrWallPoint(this BravodexPoint point)
    {
        switch (point?.BravodexPointType)
        {
            case BravodexPoint.BravodexPointTypeEnum.Default:
            case BravodexPoint.BravodexPointTypeEnum.WallPoint:
                return true;
        }
        return false;
    }

    public static bool IsFlightPoint(this BravodexPoint point)
    {
        return point?.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint;
    }

    public static bool IsWallPoint(this BravodexPoint point)
    {
        return point?.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.WallPoint;
    }

    public static bool IsArcPoint(this BravodexPoint point)
    {
        return point?.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.ArcPoint;
    }

    /// <summary>
    /// CentrePoint is accepted here but not by IsArcPoint, so the arc and circle edge tests below
    /// never treat centre points as edge points.
    /// </summary>
    public static bool IsArcOrCenterPoint(this BravodexPoint point)
    {
        switch(point?.BravodexPointType)
        {
            case BravodexPoint.BravodexPointTypeEnum.ArcPoint:
            case BravodexPoint.BravodexPointTypeEnum.CentrePoint:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Wall points count as extrapolated whatever their IsExtrapolated flag says; any other type
    /// counts only when the flag is true.
    /// </summary>
    public static bool IsExtrapolatedPoint(this BravodexPoint point)
    {
        return point?.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.WallPoint || point?.IsExtrapolated == true;
    }

    /// <summary>
    /// True only for a point whose flag is set and that is not a wall point; for a null point the
    /// first test is true but the flag comparison is false, so the result is false.
    /// </summary>
    public static bool IsExtrapolatedPointUnextrapolateable(this BravodexPoint point)
    {
        return (point?.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.WallPoint) && point?.IsExtrapolated == true;
    }

    public static bool IsFlightOrDefaultPoint(this BravodexPoint point)
    {
        switch (point?.BravodexPointType)
        {
            case BravodexPoint.BravodexPointTypeEnum.Default:
            case BravodexPoint.BravodexPointTypeEnum.FlightPoint:
            return true;
        }
        return false;
    }

    public static bool IsIgnoreOrDefaultPoint(this BravodexPoint point)
    {
        switch(point?.BravodexPointType)
        {
            case BravodexPoint.BravodexPointTypeEnum.Default:
            case BravodexPoint.BravodexPointTypeEnum.IgnorePoint:
                return true;
        }
        return false;
    }

    public static bool IsIgnoreOrDefaultOrWallPoint(this BravodexPoint point)
    {
        switch (point?.BravodexPointType)
        {
            case BravodexPoint.BravodexPointTypeEnum.Default:
            case BravodexPoint.BravodexPointTypeEnum.IgnorePoint:
            case BravodexPoint.BravodexPointTypeEnum.WallPoint:
                return true;
        }
        return false;
    }

    public static bool IsFlightDefaultOrIgnorePoint(this BravodexPoint point)
    {
        switch (point?.BravodexPointType)
        {
            case BravodexPoint.BravodexPointTypeEnum.Default:
            case BravodexPoint.BravodexPointTypeEnum.FlightPoint:
            case BravodexPoint.BravodexPointTypeEnum.IgnorePoint:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Trace and SmoothTrace accept flight points as well as default ones. Null and PointsPath
    /// accept default points only when forPathSelection is true, so by default they have no edge
    /// points. Any other path type accepts default points.
    /// </summary>
    public static bool IsEdgePoint(this BravodexPoint point, BravodexPath.BravodexPathType pathType, bool forPathSelection = false)
    {
        return pathType switch {
            BravodexPath.BravodexPathType.Arc or BravodexPath.BravodexPathType.Circle => point.IsArcPoint(),
            BravodexPath.BravodexPathType.Trace or BravodexPath.BravodexPathType.SmoothTrace => point.IsFlightOrDefaultPoint(),
            BravodexPath.BravodexPathType.Wall => point.IsWallPoint(),
            BravodexPath.BravodexPathType.Null or BravodexPath.BravodexPathType.PointsPath => point.IsDefaultPoint() && forPathSelection,
            _ => point.IsDefaultPoint(),
        };
    }

    /// <summary>
    /// Unlike IsEdgePoint, flight points never end an edge: Trace paths fall to the default case.
    /// PointsPath paths accept default points without any selection flag.
    /// </summary>
    public static bool IsEdgeEndPoint(this BravodexPoint point, BravodexPath.BravodexPathType pathType)
    {
        return pathType switch {
            BravodexPath.BravodexPathType.Arc or BravodexPath.BravodexPathType.Circle => point.IsArcPoint(),
            BravodexPath.BravodexPathType.Wall => point.IsWallPoint(),
            BravodexPath.BravodexPathType.Null => false,
            _ => point.IsDefaultPoint(),
        };
    }

    /// <summary>
    /// Walks backward from currentIndex inclusive; for types [Default, Arc, Arc] at index 2 it
    /// returns element 0. If every point back to index 0 is an arc or flight point, the first
    /// element is returned. An index at or beyond Count throws from the indexer.
    /// </summary>
    public static BravodexPoint EdgeStartPoint(this List<BravodexPoint> points, int currentIndex)
    {
        for (int i = currentIndex; i >= 0; i--)
        {
            BravodexPoint mp = points[i];
            // A null entry passes this test, since both checks are false for null, so it can be
            // returned.
            if (!mp.IsArcPoint() && !mp.IsFlightPoint())
                return mp;
        }

        return points.FirstOrDefault();
    }

    /// <summary>
    /// Walks forward from currentIndex inclusive and falls back to the last element; for [Arc,
    /// Flight, Wall] from index 0 it returns the wall point. A negative index throws from the
    /// indexer.
    /// </summary>
    public static BravodexPoint EdgeEndPoint(this List<BravodexPoint> points, int currentIndex)
    {
        for (int i = currentIndex; i < points.Count; i++)
        {
            BravodexPoint mp = points[i];
            if (!mp.IsArcPoint() && !mp.IsFlightPoint())
                return mp;
        }

        return points.LastOrDefault();
    }

    /// <summary>
    /// Wall, Arc and Circle paths keep their edge points in their own lists; every other type uses
    /// m_Points.
    /// </summary>
    public static List<BravodexPoint> EdgePoints(this BravodexPath path)
    {
        return path.PathType switch
        {
            BravodexPath.BravodexPathType.Wall => path.WallPoints,
            BravodexPath.BravodexPathType.Arc or BravodexPath.BravodexPathType.Circle => path.ArcResult.ArcPoints,
            _ => path.m_Points,
        };
    }

    /// <summary>
    /// Returns false when both coordinate arrays are missing and true when exactly one is.
    /// Otherwise it returns true as soon as one of the first three coordinates differs by more than
    /// 1e-8, and false only when all three lie within that tolerance.
    /// </summary>
    public static bool IsPointAproximatelySame(this BravodexPoint point, BravodexPoint diff)
    {
        if (point?.XYZ == null && diff?.XYZ == null)
            return false;
        else if (point?.XYZ == null && diff?.XYZ != null)
            return true;
        else if (point?.XYZ != null && diff?.XYZ == null)
            return true;
        else if (Math.Abs(point?.XYZ?[0] - diff?.XYZ?[0] ?? 0) > 0.00000001)
            return true;
        else if (Math.Abs(point?.XYZ?[1] - diff?.XYZ?[1] ?? 0) > 0.00000001)
            return true;
        else if (Math.Abs(point?.XYZ?[2] - diff?.XYZ?[2] ?? 0) > 0.00000001)
            return true;
        return false;
    }
}
