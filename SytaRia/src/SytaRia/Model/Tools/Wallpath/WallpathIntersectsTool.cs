/*
 * Reworks the edge outline of a closed measurement layer in place. Apply first turns each edge
 * into a line and joins consecutive lines at their intersections to set shared corner points. It
 * then settles the layer's measurement direction and flips any wall normals that disagree with it,
 * and writes that direction back to the layer. Inferred walls are then re-oriented between their
 * neighbours, which can split or extend those neighbours by inserting new walls. Last, every wall
 * left without source points gets one synthetic point. The order matters: later steps read
 * corners, normals and the two-point inferred walls that the earlier steps leave behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using SytaRia.Logging;
using SytaRia.Model.Enums;
using SytaRia.Model.Outputs;
using SytaRia.Model.Tools;

namespace SytaRia.Model.Tools.Wallpath;

public class WallpathIntersectsTool : ITool
{
    string ITool.Name => "Wall-path Intersects";
    public int Priority => 500;
    /// <summary>
    /// Mutates the edges in place and returns the same two list instances, with ignoreEdges passed
    /// through untouched; the early exits return without logging completion.
    /// </summary>
    public (List<Edge> edges, List<Edge> ignoreEdges) Apply(List<Edge> edges, List<Edge> ignoreEdges, MeasurementLayer layer = null)
    {
        const string fn = nameof(WallpathIntersectsTool);
        Diagnostics.LogStarted(fn);

        // ChainEdgeEndpoints indexes edges[0] and the last item, so an empty list must not get
        // past here.
        if (edges.Count == 0)
        {
            return (edges, ignoreEdges);
        }

        // BuildEdgeLines throws for layers that are not closed, so open or absent layers are
        // returned unchanged instead.
        if (layer == null || !layer.IsClosed)
        {
            return (edges, ignoreEdges);
        }

        // Gets a list of (edges, (alphaXY, betaXY)) pairs
        // Defines for ever path section (between two pause points) a pair of {alpha, beta}, 
        // which describe the following
        // Alpha: A pair of x,y coordinates that describe the direction and location where the wall underneath this path section lies
        // Beta: The normal for the alpha
        Dictionary<Edge, LinearFunction> pathWallPairs = BuildEdgeLines(layer, edges);
        // Every edge must be a key in pathWallPairs, since each one is looked up while chaining.
        ChainEdgeEndpoints(layer, edges, pathWallPairs);

        // This may come back as None; ResolveDirection then tries to infer it by voting over the
        // edges.
        MeasurementDirection layerDirection = EdgeConverter.GetMeasurementDirection(edges);
        ResolveDirection(edges, ref layerDirection);
        // The stored direction is the resolved one, which may be the opposite of what
        // GetMeasurementDirection returned.
        layer.Direction = layerDirection;

        // Needs the final direction, because it picks the rotation sign from it, and it inserts
        // new walls into the list.
        AdjustInferredWalls(ref edges, layerDirection);
        // Runs last so that inferred walls and the walls inserted above, which have empty
        // SourcePoints, all receive a synthetic point.
        InterpolateMissingPoints(edges);

        Diagnostics.LogCompleted(fn);
        return (edges, ignoreEdges);
    }

    /// <summary>
    /// Only Wall edges are touched. A wall with no points gets a single point at its midpoint,
    /// timestamped between the last point of the previous edge and the first point of the next
    /// edge.
    /// </summary>
    internal static void InterpolateMissingPoints(List<Edge> edges)
    {
        foreach (Edge edge1 in edges)
        {
            if (edge1.Type != Edge.EdgeType.Wall) continue;
            if (edge1.SourcePoints == null)
            {
                edge1.SourcePoints = [];
            }
            // Inferred walls lose their points here and always receive the synthetic one, so
            // AdjustInferredWalls, which needs their two points, must run first.
            if (edge1.IsInferred)
            {
                edge1.SourcePoints.Clear();
            }
            if (edge1.SourcePoints.Count == 0)
            {
                List<Point> prevPoints = edge1.Previous?.SourcePoints;
                List<Point> nextPoints = edge1.Next?.SourcePoints;
                // NaN marks a missing neighbour timestamp, which selects one of the branches
                // below.
                var prevTimecode = float.NaN;
                if (prevPoints != null && prevPoints.Count > 0)
                {
                    prevTimecode = prevPoints[prevPoints.Count - 1].Timestamp;
                }
                var nextTimecode = float.NaN;
                if (nextPoints != null && nextPoints.Count > 0)
                {
                    nextTimecode = nextPoints[0].Timestamp;
                }
                var center = 0f;
                // With no neighbour timestamps, center stays 0 and a point with timestamp 0 is
                // still added.
                if (float.IsNaN(prevTimecode) && float.IsNaN(nextTimecode))
                {
                    Diagnostics.LogDetailed($"Wall {edge1.Id} doesn't have previous or next Pause Points so cannot interpolate pause point timestamp!");
                }
                else if (float.IsNaN(prevTimecode))
                {
                    // Example: previous 10 and next 14 give 12; only next 14 gives 13.5; only
                    // previous 10 gives 10.5.
                    center = nextTimecode - 0.5f;
                }
                else if (float.IsNaN(nextTimecode))
                {
                    center = prevTimecode + 0.5f;
                }
                else
                {
                    center = (prevTimecode + nextTimecode) / 2;
                }
                // Uses the midpoint when the start is known, otherwise the end point alone.
                Vector3 coords = edge1.EndXyz;
                if (edge1.StartXyz.HasValue)
                {
                    coords = (edge1.StartXyz.Value + edge1.EndXyz) / 2;
                }
                // The added point carries CoreId -1 and the wall's own normal.
                edge1.SourcePoints.Add(new Point
                {
                    CoreId = -1,
                    Timestamp = center,
                    XYZ = coords,
                    Normal = edge1.EdgeNormal,
                });
            }
        }
    }

    /// <summary>
    /// For each inferred wall with exactly two points, two side walls that have points, and at
    /// least one wall beyond those sides, it sets the wall's normal between the side normals. It
    /// moves its line through one of its points, re-cuts the shared corners, and may insert walls
    /// where the side walls no longer meet cleanly.
    /// </summary>
    internal static void AdjustInferredWalls(ref List<Edge> edges, MeasurementDirection layerDirection)
    {
        // The list grows during the loop, and i is bumped whenever a wall is inserted before the
        // current one, so i keeps pointing at the inferred wall.
        for (int i = 0; i < edges.Count; i++) {
            Edge inferredWall = edges[i];
            if (!inferredWall.IsInferred) continue;
            // The new wall line is placed through one of exactly two points, so any other count is
            // skipped.
            if (inferredWall.SourcePoints == null || inferredWall.SourcePoints.Count != 2)
            {
                Diagnostics.LogDetailed($"Unexpected: Inferred wall {inferredWall.Id} does not have exactly two pause points!");
                continue;
            }
            Edge sideWall1 = inferredWall.Previous;
            Edge sideWall2 = inferredWall.Next;
            if (sideWall1 == null || sideWall2 == null) {
                Diagnostics.LogDetailed($"Unexpected: Inferred wall {inferredWall.Id} does not have both side walls!");
                continue;
            }
            if (sideWall1.SourcePoints == null) {
                Diagnostics.LogDetailed($"Unexpected: First side wall {sideWall1.Id} does not have Points!");
                continue;
            }
            if (sideWall2.SourcePoints == null) {
                Diagnostics.LogDetailed($"Unexpected: Second side wall {sideWall2.Id} does not have Points!");
                continue;
            }

            Edge sideWall1Prev = sideWall1.Previous;
            Edge sideWall2Next = sideWall2.Next;
            // With only the two side walls around it, at least one more wall is required, so this
            // case is skipped.
            if (sideWall1Prev == null && sideWall2Next == null) {
                Diagnostics.LogDetailed("Todo: we can't really handle it when we only have two side walls and the inferred wall. We need at least one further wall also ...");
                continue;
            }

            // The angle between the side normals is taken in 2D degrees; values strictly between
            // -90 and 90 get 180 added. Example: 30 becomes 210, so the rotation below is 105; an
            // angle of exactly 90 stays and gives 45.
            var angleBetweenSideWalls = AngleExtensions.ToDegrees(VectorExtensions2.AngleTo2D(VectorExtensions2.ToVector2(sideWall1.EdgeNormal), VectorExtensions2.ToVector2(sideWall2.EdgeNormal)), false);
            if(angleBetweenSideWalls < 90 && angleBetweenSideWalls > -90) {
                angleBetweenSideWalls += 180;
            }
            var intermediateAngle = angleBetweenSideWalls / 2;

            // Starting from sideWall1's normal, it rotates about Z by half that angle: negative
            // for Clockwise and positive otherwise.
            if (layerDirection == MeasurementDirection.Clockwise) {
                Quaternion rotation = QuaternionExtensions.FromZAxisDegrees(-intermediateAngle);
                inferredWall.EdgeNormal = VectorExtensions2.RotateBy(sideWall1.EdgeNormal, rotation);
            } else {
                Quaternion rotation = QuaternionExtensions.FromZAxisDegrees(intermediateAngle);
                inferredWall.EdgeNormal = VectorExtensions2.RotateBy(sideWall1.EdgeNormal, rotation);
            }
            
            var sideWall1Formula = EdgeConverter.ToLine(sideWall1);
            var sideWall2Formula = EdgeConverter.ToLine(sideWall2);

            Vector2 sideXY = Vector2.Zero;
            Point p1 = inferredWall.SourcePoints[0];
            Point p2 = inferredWall.SourcePoints[1];
            // Of the two points, the one with the smaller ProjectionFactor along the new normal
            // anchors the wall line; ties pick p1.
            var dist1 = VectorExtensions2.ProjectionFactor(p1.XYZ, inferredWall.EdgeNormal);
            var dist2 = VectorExtensions2.ProjectionFactor(p2.XYZ, inferredWall.EdgeNormal);
            if (dist1 <= dist2) {
                sideXY = VectorExtensions2.ToVector2(p1.XYZ);
            } else {
                sideXY = VectorExtensions2.ToVector2(p2.XYZ);
            }
            var inferredWallFormula = new LinearFunction(sideXY, inferredWall.EdgeNormal);

            // Move Inferred Wall
            var pointInferredSide1 = LineIntersections.Intersect(inferredWallFormula, sideWall1Formula);
            var pointInferredSide2 = LineIntersections.Intersect(inferredWallFormula, sideWall2Formula);
            // If either side line does not intersect, the wall is skipped, but its EdgeNormal has
            // already been replaced.
            if (!pointInferredSide1.HasValue || !pointInferredSide2.HasValue) {
                Diagnostics.LogDetailed("Unexpected: updated inferred wall doesn't intersect with side walls");
                continue;
            }
            // The two intersections become shared corners: sideWall1 end equals the inferred
            // start, and the inferred end equals sideWall2 start, with Z set to 0.
            sideWall1.EndXyz = VectorExtensions2.ToVector3(pointInferredSide1.Value, 0);
            sideWall1.EndXy = pointInferredSide1.Value;
            inferredWall.StartXyz = VectorExtensions2.ToVector3(pointInferredSide1.Value, 0);
            inferredWall.StartXy = pointInferredSide1.Value;

            inferredWall.EndXyz = VectorExtensions2.ToVector3(pointInferredSide2.Value, 0);
            inferredWall.EndXy = pointInferredSide2.Value;
            sideWall2.StartXyz = VectorExtensions2.ToVector3(pointInferredSide2.Value, 0);
            sideWall2.StartXy = pointInferredSide2.Value;

            // Create new additional walls if we don't actually intersect with sides completely!
            Vector2? prevPointsIntersection = IntersectNormalLine(sideWall1.StartXy.Value, inferredWall.EdgeNormal, sideWall2Formula);
            Vector2? nextPointsIntersection = IntersectNormalLine(sideWall2.EndXy, inferredWall.EdgeNormal, sideWall1Formula);

            // A side wall shorter than 0.001 disables the intersection taken from its end, which
            // is the one used on the other side wall.
            if (sideWall2.Length2D() < 0.001f) {
                nextPointsIntersection = null;
            }
            if (sideWall1.Length2D() < 0.001f) {
                prevPointsIntersection = null;
            }
            
            // This compares sideWall1's length with the distance from its end to
            // nextPointsIntersection, using a 0.01 margin. Example: length 3 and distAfter 2 split
            // sideWall1, so the part before the intersection becomes a new wall.
            if (nextPointsIntersection.HasValue) {
                var distBevore = (VectorExtensions2.ToVector2(sideWall1.EndXyz) - VectorExtensions2.ToVector2(sideWall1.StartXyz.Value)).Length();
                var distAfter = (VectorExtensions2.ToVector2(sideWall1.EndXyz) - nextPointsIntersection.Value).Length();
                if (distBevore > distAfter + 0.01f)
                {
                    var newWall = new Edge
                    {
                        Id = EdgeConverter.NextEdgeId(),
                        Type = Edge.EdgeType.Wall,
                        StartXyz = sideWall1.StartXyz,
                        StartXy = sideWall1.StartXy,
                        EndXyz = VectorExtensions2.ToVector3(nextPointsIntersection.Value, 0),
                        EndXy = nextPointsIntersection.Value,
                        EdgeNormal = sideWall1.EdgeNormal,
                        WallFeature = null,
                        SourcePoints = [],
                        Previous = sideWall1.Previous,
                        Next = sideWall1,
                    };
                    // The new wall is inserted before sideWall1, which shifts the inferred wall up
                    // by one, hence i++.
                    edges.Insert(i - 1, newWall);
                    i++;
                    
                    sideWall1.StartXyz = VectorExtensions2.ToVector3(nextPointsIntersection.Value, 0);
                    sideWall1.StartXy  = nextPointsIntersection;
                    // Relinks both neighbours so the chain runs previous, newWall, sideWall1.
                    if (sideWall1.Previous != null) sideWall1.Previous.Next = newWall;
                    sideWall1.Previous = newWall;
                    
                }
                else if (distAfter > distBevore + 0.01f && sideWall1.Previous == null)
                {
                    // When sideWall1 heads the chain and the intersection lies beyond its start, a
                    // wall from the intersection to that start extends the outline, leaving
                    // sideWall1 itself unchanged.
                    var newWall = new Edge
                    {
                        Id = EdgeConverter.NextEdgeId(),
                        Type = Edge.EdgeType.Wall,
                        
                        StartXyz = VectorExtensions2.ToVector3(nextPointsIntersection.Value, 0),
                        StartXy = nextPointsIntersection,
                        
                        EndXyz = sideWall1.StartXyz.Value,
                        EndXy = sideWall1.StartXy.Value,

                        EdgeNormal = sideWall1.EdgeNormal,
                        WallFeature = null,
                        SourcePoints = [],
                        Previous = null,
                        Next = sideWall1,
                    };
                    edges.Insert(i - 1, newWall);
                    i++;
                    
                    // The new wall has no Previous, so it becomes the new chain head.
                    sideWall1.Previous = newWall;
                }
            }
            // This mirrors the sideWall1 case for sideWall2, measured from its start toward
            // prevPointsIntersection.
            if (prevPointsIntersection.HasValue) {
                var distBevore = (VectorExtensions2.ToVector2(sideWall2.StartXyz.Value) - VectorExtensions2.ToVector2(sideWall2.EndXyz)).Length();
                var distAfter = (VectorExtensions2.ToVector2(sideWall2.StartXyz.Value) - prevPointsIntersection.Value).Length();
                if (distBevore > distAfter + 0.01f) {
                    // insert a wall between sideWall2 and its successor
                    var newWall = new Edge {
                        Id = EdgeConverter.NextEdgeId(),
                        Type = Edge.EdgeType.Wall,
                        StartXyz = VectorExtensions2.ToVector3(prevPointsIntersection.Value, 0),
                        StartXy = prevPointsIntersection,
                        EndXyz = sideWall2.EndXyz,
                        EndXy = sideWall2.EndXy,
                        EdgeNormal = sideWall2.EdgeNormal,
                        WallFeature = sideWall2.WallFeature,
                        SourcePoints = [..sideWall2.SourcePoints.TakeLast(1)], // we must remove this from sidewall2, since they don't intersect anymore
                        Previous = sideWall2,
                        Next = sideWall2.Next,
                    };
                    // The new wall goes in after sideWall2, taking over its end point and feature;
                    // sideWall2 is then cut at the intersection.
                    edges.Insert(i + 2, newWall);
                    sideWall2.EndXyz = VectorExtensions2.ToVector3(prevPointsIntersection.Value, 0);
                    sideWall2.EndXy = prevPointsIntersection.Value;
                    sideWall2.WallFeature = null;
                    // Removing the moved point keeps it from being listed on both walls.
                    if (newWall.SourcePoints.Count > 0) sideWall2.SourcePoints.Remove(newWall.SourcePoints[0]);
                    if (sideWall2.Next != null) sideWall2.Next.Previous = newWall;
                    sideWall2.Next = newWall;
                }
                else if (distAfter > distBevore + 0.01f && sideWall2.Next == null) {
                    // When sideWall2 ends the chain and the intersection lies past its end, a wall
                    // is appended from that end to the intersection.
                    var newWall = new Edge {
                        Id = EdgeConverter.NextEdgeId(),
                        Type = Edge.EdgeType.Wall,
                        
                        StartXyz = sideWall2.EndXyz,
                        StartXy = sideWall2.EndXy,

                        EndXyz = VectorExtensions2.ToVector3(prevPointsIntersection.Value, 0),
                        EndXy = prevPointsIntersection.Value,

                        SourcePoints = [],
                        EdgeNormal = sideWall2.EdgeNormal,
                        WallFeature = null,
                        Previous = sideWall2,
                        Next = null,
                    };
                    edges.Insert(i + 2, newWall);
                    sideWall2.Next = newWall;
                }
            }
        }
    }
    /// <summary>
    /// Builds a line through hlOrigin from hlNormal, the same way the inferred wall line is built,
    /// and returns its intersection with f2, or null when there is none.
    /// </summary>
    internal static Vector2? IntersectNormalLine(Vector2 hlOrigin, Vector3 hlNormal, LinearFunction f2) {
        var heightline = new LinearFunction(hlOrigin, hlNormal);
        var intersection = LineIntersections.Intersect(heightline, f2);
        return intersection;
    }
    
    /// <summary>
    /// Returns false for None; otherwise it returns true only when every edge's side fits the
    /// direction, which includes an empty list.
    /// </summary>
    internal static bool AllNormalsMatch(List<Edge> edges, MeasurementDirection layerDirection)
    {
        if (layerDirection == MeasurementDirection.None) return false;
        foreach (Edge edge in edges) {
            if (!SideFitsDirection(EdgeConverter.GetSide(edge), layerDirection)) return false;
        }
        return true;
    }

    /// <summary>
    /// When the direction is None, non-inferred edges vote: Convex counts for AntiClockwise and
    /// Concave for Clockwise. AntiClockwise needs a strict majority, so a tie with any Concave vote
    /// gives Clockwise, and no votes leave None. Then, if more than half of all edges mismatch (4
    /// or more of 7, by integer division), the direction is flipped, and every edge still
    /// mismatching has its normal negated.
    /// </summary>
    internal static void ResolveDirection(List<Edge> edges, ref MeasurementDirection layerDirection)
    {
        if (layerDirection == MeasurementDirection.None) {
            var numClockwises = 0;
            var numAntiClockwises = 0;
            foreach (Edge edge in edges) {
                if (edge.IsInferred) continue;
                var convconc = EdgeConverter.GetSide(edge);
                if (convconc == EdgeConverter.EdgeSide.Convex) {
                    numAntiClockwises++;
                }
                if (convconc == EdgeConverter.EdgeSide.Concave) {
                    numClockwises++;
                }
            }
            if (numAntiClockwises > numClockwises) {
                layerDirection = MeasurementDirection.AntiClockwise;
            } else if (numClockwises > 0) {
                layerDirection = MeasurementDirection.Clockwise;
            }
        }

        if (layerDirection == MeasurementDirection.None) {
            Diagnostics.LogDetailed("We don't know what the Measurement direction is, so we won't test wall normals now.");
            return;
        }
        int numFalseNormals = 0;
        foreach (Edge edge in edges) {
            if(!SideFitsDirection(EdgeConverter.GetSide(edge), layerDirection)) {
                numFalseNormals++;
            }
        }
        if (numFalseNormals > edges.Count / 2) {
            Diagnostics.LogDetailed($"Number of wrong wall normals: {numFalseNormals} out of {edges.Count} --> Assuming that measurement direction is incorrect!");
            if (layerDirection == MeasurementDirection.Clockwise) {
                layerDirection = MeasurementDirection.AntiClockwise;
            } else if (layerDirection == MeasurementDirection.AntiClockwise) {
                layerDirection = MeasurementDirection.Clockwise;
            }
        }
        if (numFalseNormals > 0) {
            foreach (Edge edge in edges) {
                if (!SideFitsDirection(EdgeConverter.GetSide(edge), layerDirection)) {
                    edge.EdgeNormal = -edge.EdgeNormal;
                }
            }
        }
    }    
    /// <summary>
    /// Convex pairs with AntiClockwise and Concave with Clockwise; every other combination,
    /// including a None direction, does not fit.
    /// </summary>
    internal static bool SideFitsDirection(EdgeConverter.EdgeSide measurementLayerCp_ClockwiseOrCounterclockwise, MeasurementDirection layerDirection)
    {
        if (measurementLayerCp_ClockwiseOrCounterclockwise == EdgeConverter.EdgeSide.Convex && layerDirection == MeasurementDirection.AntiClockwise) {
            return true;
        }
        if (measurementLayerCp_ClockwiseOrCounterclockwise == EdgeConverter.EdgeSide.Concave && layerDirection == MeasurementDirection.Clockwise) {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Maps each edge to the line VecFromSurfaceSample derives from it; an open layer throws on the
    /// first edge.
    /// </summary>
    internal static Dictionary<Edge, LinearFunction> BuildEdgeLines(MeasurementLayer layer, List<Edge> edges)
    {
        Dictionary<Edge, LinearFunction> dict = new();
        for (var index = 0; index < edges.Count; index++) {
            var edge = CircularListExtensions.WrapItem(edges, index);
            if(layer.IsClosed) {
                dict[edge] = EdgeConverter.VecFromSurfaceSample(edge);
            } else {
                throw new NotImplementedException("Mixed edge types not yet supported");
            }
        }

        return dict;
    }

    /// <summary>
    /// Throws when SourcePoints is null; an empty list fails on the index instead.
    /// </summary>
    internal static void SetStartFromFirstPoint(Edge firstWall)
    {
        if (firstWall.SourcePoints == null)
        {
            throw new ArgumentNullException("wall");
        }
        
        firstWall.StartXyz = firstWall.SourcePoints[0].XYZ;
        firstWall.StartXy = VectorExtensions2.ToVector2(firstWall.SourcePoints[0].XYZ);
    }

    /// <summary>
    /// Sets lastWall's end from its final source point, under the same null rule as
    /// SetStartFromFirstPoint.
    /// </summary>
    internal static void LineIntersection(Edge lastWall)
    {
        if (lastWall.SourcePoints == null)
        {
            throw new ArgumentNullException("wall");
        }

        lastWall.EndXyz = lastWall.SourcePoints[lastWall.SourcePoints.Count - 1].XYZ;
        lastWall.EndXy = VectorExtensions2.ToVector2(lastWall.SourcePoints[lastWall.SourcePoints.Count - 1].XYZ);
    }
    /// <summary>
    /// The first wall's start and the last wall's end come from their own points. Each later pair
    /// of consecutive lines is intersected to form a shared corner. The loop starts at 1, so the
    /// last and first walls are never joined; with 3 edges, only the 0-1 and 1-2 corners are
    /// computed.
    /// </summary>
    internal static void ChainEdgeEndpoints(MeasurementLayer layer, List<Edge> edges, Dictionary<Edge, LinearFunction> pathWallPairs)
    {
        SetStartFromFirstPoint(edges[0]);
        LineIntersection(edges[edges.Count - 1]);
        
        for (var i = 1; i < edges.Count; i++)
        {
            var curr = CircularListExtensions.WrapItem(edges, i);
            var prev = CircularListExtensions.PreviousItem(edges, i);
            var currSurface = pathWallPairs[curr];
            
            Vector2? intersection = LineIntersections.Intersect(pathWallPairs[prev], currSurface);
            if (intersection != null)
            {
                curr.StartXy = intersection;
                curr.StartXyz = VectorExtensions2.ToVector3(intersection.Value, 0); // Around we don't know the real Z coordinate, so we always just return 0
            }
            else
            {
                // Parallel or non-intersecting lines fall back to the current line's own
                // StartPoint.
                curr.StartXy = currSurface.StartPoint;
                curr.StartXyz = VectorExtensions2.ToVector3(curr.StartXy.Value, 0);
            }
            // Copying the start into the previous end keeps each corner identical on both walls.
            prev.EndXy = curr.StartXy.Value;
            prev.EndXyz = curr.StartXyz.Value;
        }
    }
}
