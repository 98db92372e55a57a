/*
 * Turns one measurement layer's chain of entries into output edges. Points flagged vertical become
 * pause points that are grouped into walls, and the other points become single-point ignore edges.
 * Pause points are walked in dictionary order. Consecutive points whose normals stay within
 * AlignmentTolerance of the running average share one wall built by the WallFactory in Walls, and
 * a break in alignment closes that wall and starts the next. Neighbouring walls whose normals turn
 * by more than MaxTurnAngle get an inferred joining wall, and the walls are then linked into a
 * doubly linked chain through Next, Previous and their core ids.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Numerics;

using SytaRia.Model;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Logging;

internal static class EdgeBuilder
{
    public static float InvSqrt2 = 1f / MathF.Sqrt(2f);
    /// <summary>
    /// Half turn about Y, because the quaternion's only non-zero parts are y = 1 and w = 0.
    /// </summary>
    public static Quaternion FlipRotation = new Quaternion(0, 1, 0, 0);
    public static Vector3 UpAxis = new Vector3(0, 0, 1);
    public static Vector2 XAxis2D = new Vector2(1, 0);
    /// <summary>
    /// Unit quaternion with z = -sin 45° and w = cos 45°, so it is a quarter turn about Z; its
    /// conjugate turns the other way.
    /// </summary>
    public static Quaternion NormalRotation = new Quaternion(0, 0, -InvSqrt2, InvSqrt2);
    public static IEdgeFactory Walls = new WallFactory();

    /// <summary>
    /// In degrees, compared in IsAligned against the XY angle between a point normal and the open
    /// wall's average normal.
    /// </summary>
    public const float AlignmentTolerance = 5;
    /// <summary>
    /// In degrees; neighbouring walls whose normals differ by more than this are treated as a near
    /// reversal and get a joining wall.
    /// </summary>
    public const float MaxTurnAngle = 170;

    /// <summary>
    /// Given a CoreEdge stitches together a snake of edges constructed from corepoints for ignore points and wall 
    /// </summary>
    /// <param name="core_edge">Source edge of the layer</param>
    public static (List<Edge>, List<Edge>, int) CreateEdges(Measurement inputMeasurement, MeasurementLayer inputlayer, CoreEdge core_edge)
    {
        List<Edge> lstWalls = new List<Edge>();
        List<Edge> lstPointWalls = new List<Edge>();
        int BetweenIgnorePointWallCount = 0;

        EdgeConverter.Assert(inputlayer.LayerEntries);
        Diagnostics.LogDetailed($"Creating edges for CoreEdge Id {core_edge.Id}");

        /// Sort into wall and ignore point edges
        Dictionary<CorePoint, (Edge.EdgeType, int)> pausePoints = new Dictionary<CorePoint, (Edge.EdgeType, int)>();
        Dictionary<CorePoint, int> ignorePoints = new Dictionary<CorePoint, int>();

        // The first entry's start point opens the chain and carries -1 because no entry ends at
        // it; that -1 keeps it out of BetweenIgnorePointWallCount.
        CorePoint? previousPoint = inputlayer.LayerEntries[0].StartPoint;
        if (previousPoint != null)
        {
            if (previousPoint.IsVertical)
            {
                pausePoints[previousPoint] = (inputlayer.LayerEntries[0].EdgeKind, -1);
            }
            else
            {
                ignorePoints[previousPoint] = -1;
            }
        }
        // Collects each entry's end point with the id of the entry ending there; the walk stops at
        // the first entry that is not a wall, so later entries contribute nothing.
        foreach (var edge in inputlayer.LayerEntries)
        {
            if (edge.EdgeKind != Edge.EdgeType.Wall)
            {
                break;
            }
            if (edge.EndPoint.IsVertical)
            {
                pausePoints[edge.EndPoint] = (inputlayer.LayerEntries[0].EdgeKind, edge.Id);
            }
            else
            {
                ignorePoints[edge.EndPoint] = edge.Id;
            }
        }

        // In anchor mode the first two pause points stop being wall points: they define the
        // layer's reference line, from the second back to the first, and are moved to the ignore
        // points. A single pause point is only moved. Dictionary.Add throws if either point is
        // already an ignore point.
        if (inputlayer.AnchorMode.HasValue)
        {
            if (pausePoints.Count >= 2)
            {
                var a = pausePoints.ElementAt(0);
                var b = pausePoints.ElementAt(1);
                inputlayer.ReferenceEntry = new CoreEdge(b.Key, a.Key, Edge.EdgeType.IgnoreLine);
                ignorePoints.Add(a.Key, a.Value.Item2);
                ignorePoints.Add(b.Key, b.Value.Item2);
                pausePoints.Remove(a.Key);
                pausePoints.Remove(b.Key);
            }
            else if (pausePoints.Count == 1)
            {
                var a = pausePoints.ElementAt(0);
                ignorePoints.Add(a.Key, a.Value.Item2);
                pausePoints.Remove(a.Key);
            }
        }

        CheckForDupesAndMatchWalls(inputMeasurement, pausePoints, ignorePoints);

        bool previouspointwaswallpoint = false;
        // The core edge's start point id, or its end point id when it has no start, decides where
        // the walk of pause points begins.
        int firstPointId = core_edge.StartPoint?.Id ?? core_edge.EndPoint.Id;

        if (pausePoints.Count > 0)
        {
            previouspointwaswallpoint = firstPointId == pausePoints.First().Key.Id;
        }

        Vector3? lastPausePointNormal = default;
        /// Points since a previously identified wall
        List<CorePoint> pointsSinceLastWall = new List<CorePoint>();
        // pausepointsince holds the id of the wall before the one being built, -1 for the first;
        // nextwallid holds the id of the wall after it.
        int pausepointsince = -1, nextwallid = -1;
        FeatureType previousedgewallfeaturetype = FeatureType.Wall;

        Dictionary<CorePoint, (Edge.EdgeType, int)> pausePointsWithProcess;
        // Id given to the next wall created; after each closed wall it becomes the id of the entry
        // ending at the breaking point.
        int previouswalltype;

        // When the core edge starts on the first pause point, that point is walked and the first
        // wall takes a fresh id; otherwise only later ids are walked and the first wall reuses the
        // core edge's id. Example: firstPointId 4 with pause ids 4, 6, 9 keeps all three, while
        // pause ids 2, 6, 9 keep only 6 and 9.
        if (previouspointwaswallpoint)
        {
            pausePointsWithProcess = pausePoints.Where(a => a.Key.Id >= firstPointId).ToDictionary(i => i.Key, i => i.Value);
            previouswalltype = EdgeConverter.NextEdgeId();
        }
        else
        {
            pausePointsWithProcess = pausePoints.Where(a => a.Key.Id > firstPointId).ToDictionary(i => i.Key, i => i.Value);
            previouswalltype = core_edge.Id;
        }

        foreach (var point in pausePointsWithProcess)
        {
            // Pause points that came from a layer entry have a non-negative id and count toward
            // the returned total; the chain start with -1 does not.
            if (point.Value.Item2 >= 0)
            {
                BetweenIgnorePointWallCount += 1;
            }
            // Recomputed for each point from the open wall's points; null means no wall is open
            // yet.
            lastPausePointNormal = AverageNormal(pointsSinceLastWall);
            // A pause point whose stored kind is not Wall closes the open wall and ends the walk;
            // CreateEdge throws if no points have been gathered by then.
            if (point.Value.Item1 != Edge.EdgeType.Wall)
            {
                // SingleOrDefault yields -1 when no entry ends at this point and throws if more
                // than one does.
                nextwallid = inputlayer.LayerEntries.SingleOrDefault(i => i.EndPoint == point.Key)?.Id ?? -1;
                Edge createdIgnorePointWall = Walls.CreateEdge(PointExtensions.ToOutputPoints(pointsSinceLastWall), previouswalltype, pausepointsince, nextwallid, previousedgewallfeaturetype);
                lstWalls.Add(createdIgnorePointWall);
                pausepointsince = previouswalltype;
                break;
            }

            if (lastPausePointNormal == null)
            {
                /// there are no points so far, start a list with this point
                pointsSinceLastWall.Add(point.Key);
            }
            else if (IsAligned(lastPausePointNormal.Value, point.Key))
            {
                /// Point normal is similar to the wall, add the point to the list
                pointsSinceLastWall.Add(point.Key);
                // The wall's feature type is raised to the highest priority seen among its points.
                previousedgewallfeaturetype = EdgeConverter.PickHighestPriorityType(previousedgewallfeaturetype, point.Key);
            }
            else
            {
                /// Add the wall and start a new point list
                nextwallid = inputlayer.LayerEntries.SingleOrDefault(i => i.EndPoint == point.Key)?.Id ?? -1;

                // Misaligned point: the open wall is closed, linked back to the wall before it and
                // forward to the entry ending at this point, then a new wall is seeded with this
                // point.
                Edge createdWall = Walls.CreateEdge(PointExtensions.ToOutputPoints(pointsSinceLastWall), previouswalltype, pausepointsince, nextwallid, previousedgewallfeaturetype);
                lstWalls.Add(createdWall);
                /// Keep track of the start Pause Point for the next wall
                pausepointsince = previouswalltype;
                // The id of the entry ending at this point becomes the new wall's id, so the
                // closed wall's forward id and the new wall's own id match.
                previouswalltype = nextwallid;

                pointsSinceLastWall = new List<CorePoint>
                {
                  /// First point in new edge is the current point
                  point.Key
                };
                // The new wall's feature type restarts from Wall, raised only by the seeding
                // point's type.
                previousedgewallfeaturetype = EdgeConverter.PickHighestPriorityType(FeatureType.Wall, point.Key);
            }
        }

        /// Create a wall from pointsPoints if there are remaining points
        if (pointsSinceLastWall.Count > 0)
        {
            // Points left after the walk form the last wall, which has no following wall.
            nextwallid = -1;
            Edge createdWall = Walls.CreateEdge(PointExtensions.ToOutputPoints(pointsSinceLastWall), previouswalltype, pausepointsince, nextwallid, previousedgewallfeaturetype);
            lstWalls.Add(createdWall);
        }

        // Checks neighbouring walls pairwise by how far their normals turn. A joining wall is
        // inserted at t and t is advanced past it, so the new wall is not tested itself. Example:
        // XY normals (1, 0) and (-1, 0.05) give a cosine of about -0.9988, about 177 degrees,
        // which is above 170, so JoinWalls bridges them.
        for (int t = 1; t < lstWalls.Count; t++)
        {
            Edge prevEdge = CircularListExtensions.WrapItem(lstWalls, t);
            Edge currentEdge = CircularListExtensions.PreviousItem(lstWalls, t);

            // AngleBetween returns radians; this converts them to degrees to compare with
            // MaxTurnAngle.
            float angleDegrees = Math.Abs(AngleBetween(currentEdge, prevEdge) * 180f / MathF.PI);

            if (angleDegrees > MaxTurnAngle)
            {
                /// Create edge, insert into Edgelist
                Edge newEdge = JoinWalls(currentEdge, prevEdge);
                lstWalls.Insert(t, newEdge);
                t++;
            }
        }

        // A first wall whose id is 1 is given a fresh id from EdgeConverter.
        if (lstWalls.Count > 0 && lstWalls[0].Id == 1)
        {
            lstWalls[0].Id = EdgeConverter.NextEdgeId();
        }

        /// Create ignore point edges
        foreach (var ignorePoint in ignorePoints)
        {
            // Each ignore point becomes its own IgnorePoint edge with no start and the point's XY
            // position as its end. It reuses the id of the entry that ended there, or -1 for the
            // chain start.
            int inputPointEdgeId = ignorePoint.Value;
            CorePoint ignorablePoint = ignorePoint.Key;
            Edge new_Cooredge = new Edge(inputPointEdgeId, default(Vector2?), VectorExtensions2.ToVector2(ignorablePoint.XYZ), Edge.EdgeType.IgnorePoint);
            new_Cooredge.SourcePoints = new List<Point>() { Point.FromCorePoint(ignorablePoint) };
            lstPointWalls.Add(new_Cooredge);
        }
        // Ignore points that came from layer entries are added to the pause points already
        // counted; this includes anchor points moved here that carry a non-negative entry id.
        BetweenIgnorePointWallCount += ignorePoints.Count(a => a.Value >= 0);

        /// Link neighbouring walls
        for (int t = 0; t < lstWalls.Count; t++)
        {
            // Links each wall to its neighbours by id and by reference; the first wall's start id
            // and the last wall's end id keep the values they had when created.
            if (t < lstWalls.Count - 1)
            {
                lstWalls[t].endCoreId = lstWalls[t + 1].Id;
                lstWalls[t].Next = lstWalls[t + 1];
            }
            if (t > 0)
            {
                lstWalls[t].startCoreId = lstWalls[t - 1].Id;
                lstWalls[t].Previous = lstWalls[t - 1];
            }
        }
        return (lstWalls, lstPointWalls, BetweenIgnorePointWallCount);
    }

    /// <summary>
    /// Creates an inferred wall joining the last pause point of one wall to the first pause point of the next
    /// </summary>
    public static Edge JoinWalls(Edge w1, Edge w2)
    {
        // Both walls need at least one source point, because the join runs from the last point of
        // w1 to the first point of w2.
        if (w1.SourcePoints == null || w1.SourcePoints.Count < 1)
        {
            throw new ArgumentException("Wall doesn't have any pause points", nameof(w1));
        }
        if (w2.SourcePoints == null || w2.SourcePoints.Count < 1)
        {
            throw new ArgumentException("Wall doesn't have any pause points", nameof(w2));
        }
        int wallid = EdgeConverter.NextEdgeId();
        Edge wall = new Edge { Id = wallid, Layer = w1.Layer };

        Point p0 = w1.SourcePoints.Last();
        Point p1 = w2.SourcePoints.First();
        Vector3 direction = p1.XYZ - p0.XYZ;
        Vector3 normal = p0.Normal;
        // The Y part of the gap projected onto p0's normal picks the wall normal: p0's normal
        // rotated by NormalRotation when that part is not positive, otherwise p1's normal rotated
        // by its conjugate.
        if (VectorExtensions2.ProjectOnto(direction, normal).Y <= 0)
        {
            wall.EdgeNormal = VectorExtensions2.RotateBy(normal, NormalRotation);
        }
        else
        {
            wall.EdgeNormal = VectorExtensions2.RotateBy(p1.Normal, Quaternion.Conjugate(NormalRotation));
        }
        // The inferred wall holds only the two bridging points.
        wall.SourcePoints = new List<Point>(2) { p0, p1 };
        wall.Type = Edge.EdgeType.Wall;
        wall.IsInferred = true;
        wall.WallFeature = FeatureType.Wall;
        return wall;
    }
    /// <summary>
    /// Angle in radians between the XY parts of two edge normals, with Z ignored. The cosine is
    /// clamped to [-1, 1] so that rounding cannot push Acos out of range. A normal with zero XY
    /// length gives NaN, which fails the MaxTurnAngle test in CreateEdges.
    /// </summary>
    public static float AngleBetween(Edge w1, Edge w2)
    {
        Vector3 n1 = w1.EdgeNormal;
        Vector3 n2 = w2.EdgeNormal;
        float lenN1 = MathF.Sqrt(n1[0] * n1[0] + n1[1] * n1[1]);
        float lenN2 = MathF.Sqrt(n2[0] * n2[0] + n2[1] * n2[1]);
        float cos = n1[0] * n2[0] + n1[1] * n2[1];
        cos /= lenN1 * lenN2;
        if (cos > 1)
            cos = 1;
        if (cos < -1)
            cos = -1;
        return MathF.Acos(cos);
    }
    /// <summary>
    /// Plain mean, not normalized, and null for an empty list. Example: (1, 0, 0) and (0, 1, 0)
    /// average to (0.5, 0.5, 0).
    /// </summary>
    public static Vector3? AverageNormal(List<CorePoint> points)
    {
        if (points.Count > 0)
        {
            Vector3 average = Vector3.Zero;
            foreach (CorePoint p in points)
            {
                average += p.Normal;
            }
            average = (average / points.Count);
            return average;
        }
        return null;
    }
    /// <summary>
    /// True when p's normal lies within AlignmentTolerance degrees of the average in the XY plane,
    /// as measured by VectorExtensions.AngleBetweenXY.
    /// </summary>
    public static bool IsAligned(Vector3 averageNormals, CorePoint p)
    {
        float angledeg = MathF.Abs(VectorExtensions.AngleBetweenXY(averageNormals, p.Normal) * 180f / MathF.PI);
        return angledeg <= AlignmentTolerance;
    }

    /// <summary>
    /// Reports the pause point and ignore point counts to the detailed log and changes neither
    /// dictionary.
    /// </summary>
    private static void CheckForDupesAndMatchWalls(Measurement inputMeasurement, Dictionary<CorePoint, (Edge.EdgeType, int)> pausePoints, Dictionary<CorePoint, int> ignorePoints)
    {
        Diagnostics.LogDetailed($"{pausePoints.Count} pause points & {ignorePoints.Count} ignore points");
    }
}
