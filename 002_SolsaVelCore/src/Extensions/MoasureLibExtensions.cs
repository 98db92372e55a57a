using System;
using System.Collections.Generic;
using System.Linq;
using BravaFen;

namespace SolsaVel.Core.Extensions;

/// <summary>
/// Every type check returns false for a null point, because the lifted comparison with null is
/// false.
/// </summary>
public static class MoasureLibExtensions
{
    public static bool IsIgnorePoint(this MoasurePoint point)
    {
        return point?.MoasurePointType == MoasurePoint.MoasurePointTypeEnum.MoasurePointType_EntityPointIgnore;
    }

    public static bool IsDefaultPoint(this MoasurePoint point)
    {
        return point?.MoasurePointType == MoasurePoint.MoasurePointTypeEnum.MoasurePointType_Default;
    }

    public static bool IsDefaultPointOrWallPoint(this MoasurePoint point)
    {
        switch (point?.MoasurePointType)
        {
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_Default:
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_WallPoint:
                return true;
        }
        return false;
    }

    public static bool IsFlightPoint(this MoasurePoint point)
    {
        return point?.MoasurePointType == MoasurePoint.MoasurePointTypeEnum.MoasurePointType_FlightPathPoint;
    }

    public static bool IsWallPoint(this MoasurePoint point)
    {
        return point?.MoasurePointType == MoasurePoint.MoasurePointTypeEnum.MoasurePointType_WallPoint;
    }

    public static bool IsArcPoint(this MoasurePoint point)
    {
        return point?.MoasurePointType == MoasurePoint.MoasurePointTypeEnum.MoasurePointType_ArcPoints;
    }

    public static bool IsArcOrCenterPoint(this MoasurePoint point)
    {
        switch(point?.MoasurePointType)
        {
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_ArcPoints:
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_ArcPointsCenter:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Wall points count as extrapolated whatever their IsExtrapolated flag says.
    /// </summary>
    public static bool IsExtrapolatedPoint(this MoasurePoint point)
    {
        return point?.MoasurePointType == MoasurePoint.MoasurePointTypeEnum.MoasurePointType_WallPoint || point?.IsExtrapolated == true;
    }

    /// <summary>
    /// True only for non-wall points flagged as extrapolated; a null point gives false.
    /// </summary>
    public static bool IsExtrapolatedPointUnextrapolateable(this MoasurePoint point)
    {
        return (point?.MoasurePointType != MoasurePoint.MoasurePointTypeEnum.MoasurePointType_WallPoint) && point?.IsExtrapolated == true;
    }

    public static bool IsFlightOrDefaultPoint(this MoasurePoint point)
    {
        switch (point?.MoasurePointType)
        {
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_Default:
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_FlightPathPoint:
            return true;
        }
        return false;
    }

    public static bool IsIgnoreOrDefaultPoint(this MoasurePoint point)
    {
        switch(point?.MoasurePointType)
        {
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_Default:
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_EntityPointIgnore:
                return true;
        }
        return false;
    }

    public static bool IsIgnoreOrDefaultOrWallPoint(this MoasurePoint point)
    {
        switch (point?.MoasurePointType)
        {
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_Default:
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_EntityPointIgnore:
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_WallPoint:
                return true;
        }
        return false;
    }

    public static bool IsFlightDefaultOrIgnorePoint(this MoasurePoint point)
    {
        switch (point?.MoasurePointType)
        {
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_Default:
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_FlightPathPoint:
            case MoasurePoint.MoasurePointTypeEnum.MoasurePointType_EntityPointIgnore:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Edge membership depends on the path type. Cross and manual paths also accept flight points,
    /// while section and tape paths accept default points only when forPathSelection is set and no
    /// points otherwise.
    /// </summary>
    public static bool IsEdgePoint(this MoasurePoint point, MoasurePath.MoasurePathType pathType, bool forPathSelection = false)
    {
        return pathType switch {
            MoasurePath.MoasurePathType.MoasurePathType_ArcPath or MoasurePath.MoasurePathType.MoasurePathType_TrueArcPath => point.IsArcPoint(),
            MoasurePath.MoasurePathType.MoasurePathType_CrossPath or MoasurePath.MoasurePathType.MoasurePathType_ManualPath => point.IsFlightOrDefaultPoint(),
            MoasurePath.MoasurePathType.MoasurePathType_WallPath => point.IsWallPoint(),
            MoasurePath.MoasurePathType.MoasurePathType_SectionPath or MoasurePath.MoasurePathType.MoasurePathType_Tape => point.IsDefaultPoint() && forPathSelection,
            _ => point.IsDefaultPoint(),
        };
    }

    /// <summary>
    /// Unlike IsEdgePoint, flight points never end an edge and section paths have no end points.
    /// Tape falls to the default case, so its default points end edges without needing
    /// forPathSelection.
    /// </summary>
    public static bool IsEdgeEndPoint(this MoasurePoint point, MoasurePath.MoasurePathType pathType)
    {
        return pathType switch {
            MoasurePath.MoasurePathType.MoasurePathType_ArcPath or MoasurePath.MoasurePathType.MoasurePathType_TrueArcPath => point.IsArcPoint(),
            MoasurePath.MoasurePathType.MoasurePathType_WallPath => point.IsWallPoint(),
            MoasurePath.MoasurePathType.MoasurePathType_SectionPath => false,
            _ => point.IsDefaultPoint(),
        };
    }

    /// <summary>
    /// Walks back from currentIndex, inclusive, to the nearest point that is neither arc nor
    /// flight. For types [Default, Arc, Flight] and index 2, this returns index 0. If no such point
    /// is found it returns the first point, or null for an empty list. currentIndex must be below
    /// Count. A null entry is returned as is, because it fails both type checks.
    /// </summary>
    public static MoasurePoint EdgeStartPoint(this List<MoasurePoint> points, int currentIndex)
    {
        for (int i = currentIndex; i >= 0; i--)
        {
            MoasurePoint mp = points[i];
            if (!mp.IsArcPoint() && !mp.IsFlightPoint())
                return mp;
        }

        return points.FirstOrDefault();
    }

    /// <summary>
    /// Forward version of EdgeStartPoint. If nothing qualifies it returns the last point, or null
    /// when empty. A negative currentIndex throws, while one at or past Count returns the last
    /// point.
    /// </summary>
    public static MoasurePoint EdgeEndPoint(this List<MoasurePoint> points, int currentIndex)
    {
        for (int i = currentIndex; i < points.Count; i++)
        {
            MoasurePoint mp = points[i];
            if (!mp.IsArcPoint() && !mp.IsFlightPoint())
                return mp;
        }

        return points.LastOrDefault();
    }

    /// <summary>
    /// Wall and arc paths take their edges from their own lists. An arc path needs ArcResult set,
    /// or this throws.
    /// </summary>
    public static List<MoasurePoint> EdgePoints(this MoasurePath path)
    {
        return path.PathType switch
        {
            MoasurePath.MoasurePathType.MoasurePathType_WallPath => path.WallPoints,
            MoasurePath.MoasurePathType.MoasurePathType_ArcPath or MoasurePath.MoasurePathType.MoasurePathType_TrueArcPath => path.ArcResult.ArcPoints,
            _ => path.m_Points,
        };
    }

    public static bool IsPointAproximatelySame(this MoasurePoint point, MoasurePoint diff)
    {
        if (point?.XYZ == null && diff?.XYZ == null)
            return false;
        else if (point?.XYZ == null && diff?.XYZ != null)
            return true;
        else if (point?.XYZ != null && diff?.XYZ == null)
            return true;
        else if (Math.Abs(point?.XYZ?[0] ?? -diff?.XYZ?[0] ?? 0) > 0.00000001)
            return true;
        else if (Math.Abs(point?.XYZ?[1] ?? -diff?.XYZ?[1] ?? 0) > 0.00000001)
            return true;
        else if (Math.Abs(point?.XYZ?[2] ?? -diff?.XYZ?[2] ?? 0) > 0.00000001)
            return true;
        return false;
    }
}
