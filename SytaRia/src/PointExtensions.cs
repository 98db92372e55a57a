/*
 * Helpers for points: applying a 3D transformation to a core point, converting core points into
 * output points, and testing in 2D whether points lie within a distance of a wall edge. The
 * distance is measured from a point to where a line through it, along the wall's normal, meets the
 * wall's line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;

internal static class PointExtensions {
  /// <summary>
  /// The position gets the full transformation, while the normal is only rotated, since translation
  /// has no meaning for a direction.
  /// </summary>
  public static void TransformPoint(this CorePoint p, CoreTransformation3 t) {
    p.XYZ = VectorExtensions2.ApplyTransformation(p.XYZ, t);
    p.Normal = VectorExtensions2.RotateBy(p.Normal, t.Rotation);

    // The stored orientation is composed with the transformation's rotation by quaternion
    // multiplication.
    p.Quat *= t.Rotation;
  }

  public static int CountRequestedWallTypes(this List<Point> p) {
    // This counts distinct RequestedWallType values; an empty list gives 0.
    return p.Select(a => a.RequestedWallType).Distinct().Count();
  }

  public static List<Point> ToOutputPoints(this IEnumerable<CorePoint> values) {
    List<Point> points = new List<Point>();

    foreach (CorePoint v in values) {
      points.Add(Point.FromCorePoint(v));
    }

    return points;
  }

  /// <summary>
  /// The test uses only the 2D projection of each point's XYZ and stops at the first match; an
  /// empty list returns false.
  /// </summary>
  public static bool IsAnyPointNearEdge(this List<Point> p, Edge wall, float distance) {
    foreach (Point point in p) {
      if (IsWithinDistanceOfEdge(VectorExtensions2.ToVector2(point.XYZ), wall, distance)) {
        return true;
      }
    }

    return false;
  }

  public static bool IsWithinDistanceOfEdge(this Vector2 p, Edge wall, float distance) {
    LinearFunction wallLine = EdgeConverter.ToLine(wall);
    // A second point one normal-length from p fixes the line's direction along the wall normal.
    LinearFunction testLine = new LinearFunction(p, p + VectorExtensions2.ToVector2(wall.EdgeNormal));

    Vector2? intersection = LineIntersections.Intersect(wallLine, testLine);

    if (intersection == null) {
      throw new InvalidOperationException("Cannot check gesture target if EdgeNormal is parallel to its Edge");
    }

    Vector2 intersectionValue = (Vector2)intersection;

    // If IsOnLine rejects the crossing point, the distance is never measured and the result is
    // false.
    if(!LineIntersections.IsOnLine(intersectionValue, wallLine, false)) {
      return false;
    }

    // The comparison is inclusive, so a point exactly at the given distance counts as near.
    return (p - intersectionValue).Length() <= distance;
  }
}
