/*
 * Closes a measured wall path into a loop, then splits its walls at door, window and stair
 * markers. Apply uses GetOverlapLevel to classify how the first and last edges relate. When they
 * are near-parallel and close, DistributeYawCorrection spreads the accumulated yaw drift over the
 * turns and merges the overlapping runs into one join wall. When they meet at a corner angle,
 * JoinAtIntersection snaps both to their line intersection. Neither runs while the layer is still
 * measuring, and both mutate the passed edges, list and the layer's IsComplete flag in place
 * before SplitEdgesByFeatures swaps edges carrying markers for consecutive sub-edges.
 */
namespace SytaRia.Model.Tools.Wallpath;

using global::SytaRia.Logging;
using global::SytaRia.Model.Inputs;
using global::SytaRia.Model.Outputs;
using global::SytaRia.Model.Outputs.Walls;
using global::SytaRia.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

public class WallpathCompleteTool : WallpathEditTool, ITool
{
    string ITool.Name => "Wall-path Complete";
    public int Priority => 1100;

    /// <summary>
    /// Requires a layer and throws ArgumentNullException without one. The returned tuple holds the
    /// same list instances that were passed in, edited in place.
    /// </summary>
    public (List<Edge> edges, List<Edge> ignoreEdges) Apply(List<Edge> edges, List<Edge> ignoreEdges, MeasurementLayer? layer = null)
    {
        const string methodName = nameof(WallpathCompleteTool);
        Diagnostics.LogStarted(methodName);

        ArgumentNullException.ThrowIfNull(layer, nameof(layer));

        // Reset first so the flag ends true only when a completion branch below succeeds; an
        // overlap level of -1, or a path still being measured, leaves it false.
        layer.IsComplete = false;
        // Lines are keyed by edge, and the join branch looks up the first and last edge in this
        // dictionary.
        var intersects = WallpathIntersectsTool.BuildEdgeLines(layer, edges);
        int overlapCase = GetOverlapLevel(edges);

        Diagnostics.LogDetailed($"Level of overlap: {overlapCase} -- in progress: {layer.IsMeasuring}");
        if (!layer.IsMeasuring)
        {
            switch (overlapCase)
            {
                // Level 1 overlap is when the last line overlaps with the first.
                case 1:
                    DistributeYawCorrection(layer, edges, ignoreEdges, intersects);
                    break;
                // No overlap. Last and first line are joined where they meet.
                case 0:
                    JoinAtIntersection(layer, edges, ignoreEdges, intersects);
                    break;
            }
        }
        else
        {
            Diagnostics.LogDetailed("Still measuring so skipping Wall-path completing");
        }

        // Split walls at doors, windows and stairs
        SplitEdgesByFeatures(edges);

        Diagnostics.LogCompleted(methodName);
        return (edges, ignoreEdges);
    }

    /// <summary>
    /// Moves the first edge's start and the last edge's end onto the intersection of their lines,
    /// closing the loop at a corner. Both edges must have entries in overLaps. If the lines do not
    /// intersect, Intersect returns null, nothing moves and IsComplete stays false.
    /// </summary>
    internal static void JoinAtIntersection(MeasurementLayer layer, List<Edge> collectionEdges, List<Edge> collectionIgnoreEdges, Dictionary<Edge, LinearFunction> overLaps)
    {
        var firstEdge = collectionEdges.First();
        var lastEdge = collectionEdges.Last();
        var firstOverlap = overLaps[firstEdge];
        var lastOverlap = overLaps[lastEdge];

        var intersect = LineIntersections.Intersect(firstOverlap, lastOverlap);
        if (intersect != null)
        {
            layer.IsComplete = true;
            var supposed = intersect.Value;

            // The 3D and 2D copies of each endpoint are both written so they stay consistent.
            firstEdge.StartXyz = supposed.ToVector3();
            firstEdge.StartXy = supposed;
            lastEdge.EndXyz = supposed.ToVector3();
            lastEdge.EndXy = supposed;
        }
    }

    /// <summary>
    /// Runs in phases: rotate edges to remove yaw drift, shift the backward run sideways and blend
    /// the edges before it, merge both runs into one join wall, then re-derive every corner.
    /// IsComplete is set before any of this.
    /// </summary>
    internal static void DistributeYawCorrection(MeasurementLayer layer, List<Edge> collectionEdges, List<Edge> collectionIgnoreEdges, Dictionary<Edge, LinearFunction> overLaps)
    {
        layer.IsComplete = true;

        // 1. The signed angle between the first and last edge normals is the total yaw drift, normalised to [-180,180].
        // 2. Each edge gets a share of that drift weighted by its turn relative to the previous edge.
        // 3. The share is applied as a rotation about the edge's start to all following edges,
        //    and to the ignore edges measured after it.

        var first = collectionEdges.First();
        var last = collectionEdges.Last();

        var n0 = first.EdgeNormal.ToVector2();
        var nn = last.EdgeNormal.ToVector2();
        // The signed angle in radians is converted to degrees and wrapped, so for example 350°
        // becomes -10°.
        var yawError = AngleExtensions.Normalize180(AngleExtensions.ToDegrees(n0.SignedAngle2D(nn), false));
        Diagnostics.LogDetailed($"Total yaw error: {yawError}°");

        var totalWeight = 0f;
        var weights = new Dictionary<Edge, float>();
        // Weights start at index 1 because the first edge has no earlier turn within the path.
        // Each weight is the signed relative yaw, in degrees, from the previous edge.
        for (var i = 1; i < collectionEdges.Count; i++)
        {
            var prev = CircularListExtensions.PreviousItem(collectionEdges, i);
            var currentEdge = CircularListExtensions.WrapItem(collectionEdges, i);
            var weight = AngleExtensions.ToDegrees(EdgeConverter.RelativeYaw(prev, currentEdge), false);
            weights[currentEdge] = weight;
            totalWeight += weight;
        }

        var i2 = 1;
        while (i2 < collectionEdges.Count)
        {
            var edge = CircularListExtensions.WrapItem(collectionEdges, i2);
            var timestamp = edge.SourcePoints[^1].Timestamp;

            var yaw = weights[edge];
            // Example: a yawError of 6° with turns of 90° and 90° gives totalWeight 180, so each
            // edge receives 90/180 × 6 = 3°. The shares sum to yawError because the weights sum to
            // totalWeight.
            var yawCorrection = yaw / totalWeight * yawError;
            Diagnostics.LogDetailed($"Edge {i2 - 1} to {i2} Yaw: {yaw} Yaw Error Contribution: {yawCorrection}");

            // The share is negated so the rotation about the Z axis counters the drift.
            var angular_ds = QuaternionExtensions.FromZAxisRadians(-AngleExtensions.ToRadians(yawCorrection));

            // This edge and every later one are rotated about this edge's current start. The rest
            // of the path is carried along, so corrections made at earlier edges accumulate on
            // later ones.
            var edgesFuture = collectionEdges.Where((e, index) => index >= i2).ToList();
            foreach (var futureEdge in edgesFuture)
            {
                EdgeConverter.RotateEdge(futureEdge, edge.StartXy!.Value, angular_ds);
            }

            // Ignore edges are matched by time, not position: only those whose first sample is
            // later than this edge's last sample are rotated.
            foreach (var ignoreEdge in collectionIgnoreEdges.Where(e => e.SourcePoints[0].Timestamp > timestamp))
            {
                EdgeConverter.RotateEdge(ignoreEdge, edge.StartXy!.Value, angular_ds);
            }

            i2++;
        }


        // Recomputed only for logging, to show the drift left after rotation.
        var nf1 = first.EdgeNormal.ToVector2();
        var nfn = last.EdgeNormal.ToVector2();
        yawError = AngleExtensions.Normalize180(AngleExtensions.ToDegrees(nf1.SignedAngle2D(nfn), false));
        Diagnostics.LogDetailed($"Final Yaw error: {yawError:0.00}°");

        // Blend the remaining perpendicular offset between the forward and backward runs:
        // the backward run gets the full correction, the edges in between a share falling off with their length.
        var forwards = EdgeConverter.ForwardEdges(collectionEdges);
        // l is the terminal edge of the forward run and f that of the backward run. Their centroid
        // offset, projected on l's normal and negated, is the perpendicular gap to close.
        var l = EdgeConverter.TerminalEdge(forwards, true);
        var backwards = EdgeConverter.BackwardEdges(collectionEdges);
        var f = EdgeConverter.TerminalEdge(backwards, false);
        var correction = EdgeConverter.Centroid(f) - EdgeConverter.Centroid(l);
        var correctionDisplacement = -correction.ProjectOnto(l.EdgeNormal).ToVector2();
        Diagnostics.LogDetailed($"Total Correction: {correction}");
        Diagnostics.LogDetailed($"Displacement correction (perpendicular): {correctionDisplacement}");

        // Walks back through Previous links from the edge before the backward run's last edge
        // until it reaches the forward run's last edge or a null link. Each edge's cumulative
        // length is stored by Id, and total_b ends as the length of that in-between chain.
        var total_b = 0f;
        var sEdges = new Dictionary<int, float>();
        var current_1 = backwards[^1].Previous;
        while (current_1 != null && current_1 != forwards[^1])
        {
            total_b = total_b + current_1.Length2D();
            sEdges[current_1.Id] = total_b;
            current_1 = current_1.Previous;
        }

        // Shift the backward edges by the full displacement
        foreach (var e in backwards)
        {
            // Both endpoints of every backward edge get the full displacement, moving the backward
            // run rigidly.
            e.StartXy = e.StartXy + correctionDisplacement;
            e.StartXyz = e.StartXy.Value.ToVector3();
            e.EndXy = e.EndXy + correctionDisplacement;
            e.EndXyz = e.EndXy.ToVector3();
        }


        var fS = EdgeConverter.TerminalEdge(backwards, false);
        var scale = 1f;
        // Example: two in-between edges of lengths 2 then 3 give total_b 5. The first gets an end
        // shift of 1.0 and a start shift of 1 − 2/5 = 0.6. The second gets an end shift of 0.6,
        // since scale carries over, and a start shift of 1 − 5/5 = 0. Adjacent endpoints therefore
        // move together, and the last edge reached keeps its start.
        var current = backwards[^1].Previous;
        while (current != null && current != forwards[^1])
        {
            var totalDisplacement = scale * correctionDisplacement;
            current.EndXy = current.EndXy + totalDisplacement;
            current.EndXyz = current.EndXy.ToVector3();

            var rollingSEDgeLength = sEdges[current.Id];
            scale = 1f - rollingSEDgeLength / total_b;
            totalDisplacement = scale * correctionDisplacement;
            current.StartXy = current.StartXy + totalDisplacement;
            current.StartXyz = current.StartXy.Value.ToVector3();
            current = current.Previous;
        }


        // Check final displacement vector is zero along the joining wall.
        correction = EdgeConverter.Centroid(fS) - EdgeConverter.Centroid(l);
        // Recomputed after the shift for logging only.
        correctionDisplacement = -correction.ProjectOnto(l.EdgeNormal).ToVector2();
        Diagnostics.LogDetailed($"Total Correction: {correction}");
        Diagnostics.LogDetailed($"Displacement correction (perpendicular): {correctionDisplacement}");

        // Create join wall
        var median = new Edge
        {
            Id = EdgeConverter.NextEdgeId(),
            StartXyz = fS.StartXyz,
            StartXy = fS.StartXy,
            EndXyz = l.EndXyz,
            EndXy = l.EndXy,
            Type = Edge.EdgeType.Wall,
            Next = l.Next,
            Previous = fS.Previous,
            EdgeNormal = (l.EdgeNormal + fS.EdgeNormal).Normalized3D(),
            SourcePoints = new(),
        };

        // The join wall spans from the backward terminal's start to the forward terminal's end and
        // gathers the source points of both runs, whose edges are then removed from the list.
        foreach (var e in forwards)
        {
            if (e.SourcePoints != null)
            {
                median.SourcePoints.AddRange(e.SourcePoints);
            }

            collectionEdges.Remove(e);
        }

        foreach (var e in backwards)
        {
            if (e.SourcePoints != null)
            {
                median.SourcePoints.AddRange(e.SourcePoints);
            }

            collectionEdges.Remove(e);
        }

        EdgeConverter.CalcEdgeNormal(median);

        // Inserted at index 0, so the join wall sits between the last edge and the next edge in
        // the circular corner pass below.
        collectionEdges.Insert(0, median);

        // Update neighboring corners
        for (var i = 0; i < collectionEdges.Count; i++)
        {
            // Each corner is re-derived from neighbouring lines, wrapping at the list ends. Edges
            // are processed in order, so an edge's start uses the previous edge's already updated
            // line. Where the lines are parallel, Intersect gives null and the old endpoint is
            // kept.
            var neighboringEdgeStart = EdgeConverter.ToLine(CircularListExtensions.PreviousItem(collectionEdges, i));
            var edge = CircularListExtensions.WrapItem(collectionEdges, i);
            var edgeLine = EdgeConverter.ToLine(edge);
            var neighboringEdgeFinish = EdgeConverter.ToLine(CircularListExtensions.NextItem(collectionEdges, i));

            edge.StartXy = LineIntersections.Intersect(neighboringEdgeStart, edgeLine) ?? edge.StartXy;
            edge.StartXyz = edge.StartXy?.ToVector3();
            edge.EndXy = LineIntersections.Intersect(edgeLine, neighboringEdgeFinish) ?? edge.EndXy;
            edge.EndXyz = edge.EndXy.ToVector3();
        }
    }

    /// <summary>
    /// Builds lines from both wall and ignore edges and fits one centre line direction through all
    /// of them. Indexing the last ignore edge throws ArgumentOutOfRangeException when
    /// collectionIgnoreEdges is empty.
    /// </summary>
    internal static List<Edge> ComputeOutline(List<Edge> collectionEdges, List<Edge> collectionIgnoreEdges)
    {
        var intersects = new List<LinearFunction>();

        foreach (var edge in collectionEdges)
        {
            intersects.Add(EdgeConverter.ToLine(edge));
        }

        foreach (var edge in collectionIgnoreEdges)
        {
            intersects.Add(EdgeConverter.ToLine(edge));
        }


        Vector3 mediumNormal = LineIntersections.FindCenterFunction(intersects).UnitDirection.ToVector3();

        var median = new List<Edge>();

        median.Add(new Edge
        {
            Id = EdgeConverter.NextEdgeId(),
            StartXyz = collectionIgnoreEdges[collectionIgnoreEdges.Count - 1].StartXyz,
            EdgeNormal = mediumNormal
        });

        return new List<Edge>();
    }

    /// <summary>
    /// Links the edges, then builds replacement sub-edges for each edge whose source points include
    /// a door, window or stairs start marker. Replacements are collected and swapped in after the
    /// loop, so the loop's indices stay valid, and each one takes the original edge's position.
    /// </summary>
    internal static void SplitEdgesByFeatures(List<Edge> edges)
    {
        var substitutions = new Dictionary<Edge, List<Edge>>();
        EdgeConverter.LinkEdges(edges);

        for (var index = 0; index < edges.Count; index++)
        {
            var edge = edges[index];
            var hasOpening = edge.SourcePoints != null
                && edge.SourcePoints.Any(p => p.RequestedWallType is InputFeatureType.DoorStart or InputFeatureType.WindowStart or InputFeatureType.StairsStart);
            if (!hasOpening)
            {
                continue;
            }

            // A single point gives nothing to split, so the whole edge takes the requested
            // feature. It is cleared instead when the edge is last in the list or followed by an
            // ignore line; the index + 1 check keeps NextItem from wrapping to the first edge.
            if (edge.SourcePoints!.Count < 2)
            {
                if (index + 1 < edges.Count && CircularListExtensions.NextItem(edges, index).Type != Edge.EdgeType.IgnoreLine)
                {
                    var requested = edge.SourcePoints.Single().RequestedWallType;
                    edge.WallFeature = requested.HasValue ? WallUtilities.ToWallFeatureType(requested.Value) : FeatureType.Wall;
                }
                else
                {
                    edge.WallFeature = null;
                }

                continue;
            }

            // Project each point onto the wall and record where the feature type changes
            var start = edge.StartXy!.Value;
            // Entries pair a position on the wall with a feature type and source point, in source
            // point order. A plain Wall entry closes at the edge end.
            var crossings = new List<(Vector2 Position, FeatureType Type, Point? Source)>();
            var line = EdgeConverter.ToLine(edge);

            for (var pointIndex = 0; pointIndex < edge.SourcePoints.Count; pointIndex++)
            {
                var point = edge.SourcePoints[pointIndex];
                var position = point.XYZ.ToVector2();
                var normalLine = new LinearFunction(position, position + line.UnitDirection);
                // A point whose line has no intersection with the wall line is skipped.
                var crossing = LineIntersections.Intersect(line, normalLine);
                if (crossing == null)
                {
                    continue;
                }

                // Parameters outside [0,1] are pulled to 1% or 99% along the wall. For example, a
                // point projecting before the start of a 10 m wall lands 0.1 m in, not on or
                // beyond an endpoint.
                var t = SegmentGeometry.LineParameter(crossing.Value, edge.StartXy.Value, edge.EndXy);
                if (t < 0f)
                {
                    crossing = edge.StartXy.Value + 0.01f * (edge.EndXy - edge.StartXy.Value);
                }
                else if (t > 1f)
                {
                    crossing = edge.StartXy.Value + 0.99f * (edge.EndXy - edge.StartXy.Value);
                }

                // The opening Wall entry is added only when the first point's crossing is not
                // already at the start. If the first point was skipped, no start entry is added.
                if (pointIndex == 0 && crossing != start)
                {
                    crossings.Add((start, FeatureType.Wall, null));
                }

                // A point with no requested type is mapped from the enum's default value.
                var type = WallUtilities.ToWallFeatureType(point.RequestedWallType.GetValueOrDefault());
                crossings.Add((crossing.Value, type, point));
            }

            crossings.Add((edge.EndXy, FeatureType.Wall, null));

            Vector2? segmentStart = null;
            FeatureType? segmentType = null;
            var newEdges = new List<Edge>();
            var lastCrossing = crossings.Last();
            var points = new List<Point>();

            // Each piece takes the type of the entry that opens it and ends at the next entry of a
            // different type or at the final entry. Example: entries Wall at start, Door at 2,
            // Wall at end give a Wall piece from start to 2 and a Door piece from 2 to end.
            // Entries repeating the current type neither split nor add their source point.
            foreach (var entry in crossings)
            {
                if (!segmentStart.HasValue)
                {
                    segmentStart = entry.Position;
                    segmentType = entry.Type;
                    if (entry.Source.HasValue)
                    {
                        points.Add(entry.Source.Value);
                    }
                }
                else if (entry.Type != segmentType || entry.Equals(lastCrossing))
                {
                    // The closing entry's source point is kept on both the closed piece and the
                    // piece it opens.
                    if (entry.Source.HasValue)
                    {
                        points.Add(entry.Source.Value);
                    }

                    var split = new Edge(EdgeConverter.NextEdgeId(), segmentStart, entry.Position, Edge.EdgeType.Wall)
                    {
                        EdgeNormal = edge.EdgeNormal,
                        WallFeature = segmentType,
                    };
                    split.SourcePoints = points;
                    newEdges.Add(split);

                    segmentStart = entry.Position;
                    segmentType = entry.Type;
                    points = new List<Point>();
                    if (entry.Source.HasValue)
                    {
                        points.Add(entry.Source.Value);
                    }
                }
            }

            // Pieces whose ends approximately coincide, such as one opened and closed at the same
            // position, are dropped.
            var zeroLength = newEdges.Where(e => e.StartXy!.Value.ApproximatelyEquals2D(e.EndXy)).ToList();
            if (zeroLength.Count != 0)
            {
                Diagnostics.LogDetailed($"Removing {zeroLength.Count} zero-length sustitutions.");
                foreach (var removed in zeroLength)
                {
                    newEdges.Remove(removed);
                }
            }

            // Inferred status carries over to every piece.
            if (edge.IsInferred)
            {
                newEdges.ForEach(e => e.IsInferred = true);
            }

            substitutions[edge] = newEdges;
        }

        foreach (var kvp in substitutions)
        {
            // Looked up by reference at replacement time, because earlier replacements shift
            // indices.
            var idx = edges.IndexOf(kvp.Key);
            if (idx != -1)
            {
                edges.RemoveAt(idx);
                edges.InsertRange(idx, kvp.Value);
            }
        }
    }

    /// <summary>
    /// Returns 1 when the last edge runs back over the first: same direction within the angular
    /// setting, and a perpendicular offset under a fraction of the total 2D path length. Returns 0
    /// when they meet at a corner angle, and -1 otherwise, including paths with fewer than three
    /// edges. Example: a 20 m path with a distance setting of 0.05 would allow 1 m of offset.
    /// </summary>
    internal static int GetOverlapLevel(List<Edge> edges)
    {
        var totalDistance = 0d;
        foreach (var edge in edges)
        {
            totalDistance += edge.Length2D();
        }

        if (edges.Count >= 3)
        {
            bool isLevel1 = AreEdgesOverlapping(edges.First(), edges.Last(), Settings.WallPathSettings.WallOverlapAngularRangeDegrees, totalDistance * Settings.WallPathSettings.WallOverlapDistanceThreshold);
            if (isLevel1)
            {
                return 1;
            }
            else
            {
                var validSmall = IsCornerAngle(edges.First(), edges.Last());
                if (validSmall)
                {
                    return 0;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Compares edge directions, not normals. Acos of the dot product yields 0–180°, and only
    /// angles strictly between 10° and 160° count, so nearly parallel or nearly reversed edges are
    /// rejected.
    /// </summary>
    internal static bool IsCornerAngle(Edge e0, Edge e1)
    {
        bool hasOverlap = false;
        var n0 = (e0.EndXy - e0.StartXy!.Value).Normalized2D();
        var n1 = (e1.EndXy - e1.StartXy!.Value).Normalized2D();
        var dot = Vector2.Dot(n0, n1);
        // Clamping guards Acos against rounding just outside [-1,1], which would give NaN.
        if (dot > 1f)
        {
            dot = 1f;
        }
        else if (dot < -1f)
        {
            dot = -1f;
        }

        var rawAngle = MathF.Acos(dot);
        var absAngle = MathF.Abs(AngleExtensions.ToDegrees(rawAngle, false));

        if (absAngle < 160f && absAngle > 10f)
        {
            hasOverlap = true;
        }

        return hasOverlap;
    }

    /// <summary>
    /// The edges must point nearly the same way, with a direction angle under maxAngleDegrees;
    /// reversed edges give about 180° and fail. The offset runs from e0's start to e1's end with Z
    /// dropped and is projected onto e0's normal, so it measures sideways separation only. The
    /// default threshold makes this an angle-only test.
    /// </summary>
    internal static bool AreEdgesOverlapping(Edge e0, Edge e1, float maxAngleDegrees, double distanceThreshold = double.MaxValue)
    {
        bool hasOverlap = false;
        var n0 = (e0.EndXy - e0.StartXy!.Value).Normalized2D();
        var n1 = (e1.EndXy - e1.StartXy!.Value).Normalized2D();
        var dot = Vector2.Dot(n0, n1);
        // Clamping keeps Acos from returning NaN when rounding pushes the dot product past ±1.
        if (dot > 1f)
        {
            dot = 1f;
        }
        else if (dot < -1f)
        {
            dot = -1f;
        }

        var rawAngle = MathF.Acos(dot);
        var absAngle = MathF.Abs(AngleExtensions.ToDegrees(rawAngle, false));

        if (absAngle < maxAngleDegrees)
        {
            var alongDisp = (e1.EndXyz - e0.StartXyz!.Value).FlattenZ().ProjectOnto(e0.EdgeNormal);

            if (alongDisp.Length() < distanceThreshold)
            {
                hasOverlap = true;
            }
        }

        return hasOverlap;
    }
}
