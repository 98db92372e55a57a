/*
 * Straightens a traced outline so its edges meet at snapped angles, then repairs the joins between
 * them. Apply collapses colinear edges and keeps the edge types it can handle. It then turns edges
 * either toward a reference vector from the layer or measurement, or relative to a reference edge
 * chosen from the kept list. Each turn pivots on one joint and carries the rest of the chain on
 * that side with it, so the edges stay connected. Afterwards it may move the outline to the
 * origin, joins neighbouring walls where their lines cross, closes complete layers and collapses
 * colinear edges again.
 */
using System.Numerics;
using SytaRia.Logging;
using SytaRia.Model.Enums;
using SytaRia.Model.Outputs;
using SytaRia.Settings;

namespace SytaRia.Model.Tools;

public class SquareUpTool : ITool
{
    public string Name => "Square Up";
    public int Priority => 1200;

    /// <summary>
    /// Tolerance handed to SnapWindowFactory when SnapTargets is built in the constructor.
    /// </summary>
    public float Tolerance { get; private init; }

    /// <summary>
    /// Angle windows that every rotate method snaps against; FortyFiveDegrees selects the octant
    /// set, and any other configuration selects the cardinal set.
    /// </summary>
    internal List<SnapWindow> SnapTargets { get; private init; }

    internal SquareUpTool(float tolerance, SnapWindowConfiguration snapWindowConfiguration)
    {
        Tolerance = tolerance;
        SnapTargets = snapWindowConfiguration == SnapWindowConfiguration.FortyFiveDegrees
            ? SnapWindowFactory.CreateOctantSnapWindows(tolerance)
            : SnapWindowFactory.CreateCardinalSnapWindows(tolerance);
    }


    public (List<Edge>, List<Edge>) Apply(
        List<Edge> edges,
        List<Edge> ignoreEdges,
        MeasurementLayer? layer = null)
    {
        const string logCategory = nameof(SquareUpTool);
        Diagnostics.LogStarted(logCategory, null);
        
        // The check runs after the start log, so a missing layer logs a start but no completion;
        // layer is optional in the signature but required here.
        if (layer == null) throw new ArgumentNullException(nameof(layer));

        // An empty list is returned untouched, before any collapsing or logging of the closed
        // state.
        if (edges.Count == 0) return (edges, ignoreEdges);

        // === Pre-Square-Up ===
        EdgeConverter.CollapseColinearEdges(edges);
        // The closed state is only logged, before and after, for comparison; it does not steer any
        // step.
        var isClosedPreSquareUp = EdgeConverter.IsMeasurementClosed(edges);
        Diagnostics.LogDetailed($"Closed pre-square-up: {isClosedPreSquareUp}");
        
        // Despite its name, skippedEdges holds the edges square-up can handle; if none remain
        // (only point edges), both lists return with colinear edges already collapsed.
        var skippedEdges = FilterSupportedEdges(edges);
        
        if (skippedEdges.Count == 0)
            return (edges, ignoreEdges);
        
        // A vector on the layer context takes precedence over the measurement's tool set vector.
        var referenceVector = GetReferenceVector(layer.Measurement, layer);
        if (referenceVector is not null)
        {
            // Square-up with Vector
            Diagnostics.LogDetailed("Using reference vector to square up...");
            Diagnostics.LogDetailed($"Reference vector: {referenceVector:0.00}");
            // Vector mode turns the full edges list, point edges included, and leaves ignoreEdges
            // where they are.
            RotateEdgesToVector(edges, referenceVector.Value);
        }
        else
        {
            Diagnostics.LogDetailed("Using reference Edge to square up...");
            // === Square-up with Edge as reference ===
            var referenceEdgeMode = FloorPlanSettings.ReferenceEdgeMode;
            var referenceEdge = SelectReferenceEdge(skippedEdges, referenceEdgeMode);
            Diagnostics.LogDetailed($"Reference Edge: {referenceEdge}");
            
            // The reference edge stays fixed; earlier edges are turned walking backward from it,
            // and later ones walking forward.
            var (precedingEdges, succeedingEdges) = SplitAroundEdge(skippedEdges, referenceEdge);
        
            RotatePrecedingEdges(precedingEdges, referenceEdge, ignoreEdges);
            RotateSucceedingEdges(succeedingEdges, referenceEdge, ignoreEdges);
        }
        
        // Any Edge-oriented fixes/translations goes here
        if (layer.AlignmentStatus != MeasurementLayer.AlignmentStatusEnum.Aligned) CloseLoopAtOrigin(ref edges);
        // Every adjacent pair must be walls, otherwise JoinWallPair throws.
        JoinAdjacentWalls(edges);
        // Only a complete layer has its first start and last end pinned to one shared point.
        if (layer?.IsComplete == true) SnapEndpointsToIntersection(edges);

        // === Post-Square-Up ===
        EdgeConverter.CollapseColinearEdges(edges);
        var isClosedPostSquareUp = EdgeConverter.IsMeasurementClosed(edges);
        Diagnostics.LogDetailed($"Closed post-square-up: {isClosedPostSquareUp}");

        Diagnostics.LogCompleted(logCategory, null);
        // The returned lists are the same list instances that were passed in.
        return (edges, ignoreEdges);
    }
    
   
       /// <summary>
       /// Builds a new list in input order, which the later split around the reference edge relies
       /// on. Line, trace, ignore-line, wall and hidden edges are kept. Point and ignore-point
       /// edges are dropped, as is any type with no case here. A curve or circle edge aborts the
       /// whole call with NotImplementedException.
       /// </summary>
       internal static List<Edge> FilterSupportedEdges(List<Edge> edges)
    {
        List<Edge> filteredEdgesForSquareUp = new List<Edge>();
        
        // There are some Edges that we cannot square-up... like adjusting with circle Edges.
        // Just flag it as a critical issue no matter-what, then!
        foreach (var edge in edges)
        {
            switch (edge.Type)
            {
                case Edge.EdgeType.StraightLine:
                case Edge.EdgeType.TraceLine:
                case Edge.EdgeType.IgnoreLine:
                case Edge.EdgeType.Wall:
                case Edge.EdgeType.Hidden:
                    filteredEdgesForSquareUp.Add(edge);
                    break;
                case Edge.EdgeType.Curve:
                case Edge.EdgeType.Circle:
                    throw new NotImplementedException("Square-up not yet implemented for curve and circle Edges.");
                case Edge.EdgeType.Point:
                    // Valid for skip
                    break;
                case Edge.EdgeType.IgnorePoint:
                    // Valid for skip, too
                    break;
            }
        }
        
        return filteredEdgesForSquareUp;
    } 
     /// <summary>
     /// Returns null only when neither the layer context nor the measurement tool set carries a
     /// vector.
     /// </summary>
     internal static Vector2? GetReferenceVector(Measurement measurement, MeasurementLayer layer)
    {
        return layer.LayerContext?.Vector
               ?? measurement.ToolSet.Vector;
    }
     /// <summary>
     /// In LongestEdge mode, ignore-lines are excluded and the longest remaining edge in 2D wins.
     /// OrderByDescending is stable, so among equal lengths the earliest edge is chosen. If every
     /// edge is an ignore-line, First throws InvalidOperationException. Any other mode takes the
     /// first edge, whatever its type.
     /// </summary>
     internal static Edge SelectReferenceEdge(List<Edge> edges, ReferenceEdgeMode referenceEdgeMode)
    {
        if (referenceEdgeMode == ReferenceEdgeMode.LongestEdge)
        {
            Diagnostics.LogDetailed("Using longest Edge to square-up");
            
            var referenceEdge = edges
                .Where(e => e.Type != Edge.EdgeType.IgnoreLine)
                .OrderByDescending(e => e.Length2D())
                .First();
                
            Diagnostics.LogDetailed($"Reference Edge: {referenceEdge.Id}");
                
            return referenceEdge;
        }

        Diagnostics.LogDetailed("Using first Edge to square-up");
        return edges[0];
    }
     /// <summary>
     /// Splits by list position: for five edges with the reference at index 2, indices 0 and 1
     /// precede and 3 and 4 succeed, while the reference goes in neither list. If the reference is
     /// absent, IndexOf gives -1 and every edge succeeds. A duplicate reference splits at its first
     /// occurrence.
     /// </summary>
     internal static (List<Edge> Preceding, List<Edge> Succeeding) SplitAroundEdge(List<Edge> edges, Edge referenceEdge)
    {
        var indexOfReferenceEdge = edges.IndexOf(referenceEdge);
        
        List<Edge> precedingEdges = new List<Edge>();
        List<Edge> succeedingEdges = new List<Edge>();
        
        for (int i = 0; i < edges.Count; i++)
        {
            if (i < indexOfReferenceEdge)
            {
                precedingEdges.Add(edges[i]);
            }
            else if (i > indexOfReferenceEdge)
            {
                succeedingEdges.Add(edges[i]);
            }
            else
            {
                // Do nothing since this is the preceding and succeeding Edge
                // residing at the same position, which is the reference Edge
            }
        }
        
        return (precedingEdges, succeedingEdges);
    }
     /// <summary>
     /// Walks from the edge nearest the reference back to the first edge. Each edge's angle to the
     /// reference is snapped. If a correction is needed, that edge and all earlier ones turn about
     /// its end point, the joint facing the reference, so the chain stays joined. Later steps
     /// measure angles that earlier turns have already changed, so the walking order matters.
     /// Ignore edges whose first source point is older than this edge's last source point are
     /// turned as well.
     /// </summary>
     internal void RotatePrecedingEdges(List<Edge> precedingEdges, Edge referenceEdge,
        List<Edge> ignoreEdges)  
    {
        for (int i = precedingEdges.Count - 1; i >= 0; i--)
        {
            Edge currentEdge = precedingEdges[i];
    
            // An edge with no source points is rejected, because its last point's timestamp
            // decides which ignore edges move with it.
            if (currentEdge.SourcePoints is null || currentEdge.SourcePoints.Count == 0)
                throw new InvalidDataException("TODO! We currently require all edges to have at least one pause point registered for SquareUp");
            
            var currentEdgeCreatedAt = currentEdge.SourcePoints[^1].Timestamp;
            
            // Angle from this edge to the reference, converted to degrees and passed through
            // Normalize360.
            var angleInDegrees = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(
                VectorExtensions2.SignedAngle2D(EdgeConverter.ToDirection2D(currentEdge), EdgeConverter.ToDirection2D(referenceEdge)), false));
            
            // SnapToWindows picks the target angle for the current angle from SnapTargets.
            var correctionInDegrees = SnapWindowFactory.SnapToWindows(SnapTargets, angleInDegrees);
            
            // The difference is the rotation to apply; exactly zero means the edge is already on
            // target and nothing moves.
            var correctionInDegreesDelta = SnapWindowFactory.WrapAngleDifference(angleInDegrees, correctionInDegrees);
                
            if (correctionInDegreesDelta != 0)  
            {
                Diagnostics.LogDetailed($"Edge {currentEdge.Id} (Precedes reference) Current:{angleInDegrees:0.00}° Target:{correctionInDegrees:0.00}° Correction: {correctionInDegreesDelta:0.00}°");
                
                var fromPoint = VectorExtensions2.ToVector2(currentEdge.EndXyz);
                var correctorRotation = QuaternionExtensions.FromZAxisRadians(AngleExtensions.ToRadians(correctionInDegreesDelta));
                
                // Counting down from i rotates the current edge and every edge before it about the
                // same pivot.
                for (int subI = i; subI >= 0; subI--)
                {
                    Edge edge = precedingEdges[subI];
                    EdgeConverter.RotateEdge(edge, fromPoint, correctorRotation);
                    
                    if(i == subI)
                    {
                        var measuredAngleAfterRotation = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(
                            VectorExtensions2.SignedAngle2D(EdgeConverter.ToDirection2D(edge), EdgeConverter.ToDirection2D(referenceEdge)), false));
                        Diagnostics.LogDetailed($"Edge {edge.Id} Angle after rotation: {measuredAngleAfterRotation:0.00}°");
                    }
                }
                
                // We must also ensure that Edges that have been set to ignore are re-positioned
                var ignoreEdgesPrecedingCurrentEdge = ignoreEdges.Where(edge => edge.SourcePoints[0].Timestamp < currentEdgeCreatedAt);
                foreach (var ignoreEdge in ignoreEdgesPrecedingCurrentEdge)
                {
                    EdgeConverter.RotateEdge(ignoreEdge, fromPoint, correctorRotation);
                }
            }
        }
    }
     /// <summary>
     /// Mirrors RotatePrecedingEdges while walking forward. Each corrected edge and all later ones
     /// turn about its start point, or its end if no start is set. Ignore edges whose first source
     /// point is newer than this edge's last source point follow the turn.
     /// </summary>
     internal void RotateSucceedingEdges(List<Edge> succeedingEdges, Edge referenceEdge,
        List<Edge> ignoreEdges) 
    { 
        // === Succeeding Edges ===
        for (int i = 0; i < succeedingEdges.Count; i++)
        {
            Edge currentEdge = succeedingEdges[i];
                
            if (currentEdge.SourcePoints is null || currentEdge.SourcePoints.Count == 0)
                throw new InvalidDataException("TODO! We currently require all edges to have at least one pause point registered for SquareUp");
            
            var currentEdgeCreatedAt = currentEdge.SourcePoints[^1].Timestamp;
            
            var angleInDegrees = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(
                VectorExtensions2.SignedAngle2D(EdgeConverter.ToDirection2D(currentEdge), EdgeConverter.ToDirection2D(referenceEdge)), false));
            
            var correctionInDegrees = SnapWindowFactory.SnapToWindows(SnapTargets, angleInDegrees);
            
            var correctionInDegreesDelta = SnapWindowFactory.WrapAngleDifference(angleInDegrees, correctionInDegrees);
                
            if (correctionInDegreesDelta != 0)
            {
                Diagnostics.LogDetailed($"Edge {currentEdge.Id} (Succeeds reference) Current:{angleInDegrees:0.00}° Target:{correctionInDegrees:0.00}° Correction: {correctionInDegreesDelta:0.00}°");

                var fromPoint = VectorExtensions2.ToVector2(currentEdge.StartXyz ?? currentEdge.EndXyz);
                var correctorRotation = QuaternionExtensions.FromZAxisRadians(AngleExtensions.ToRadians(correctionInDegreesDelta));
                
                // Counting up from i rotates the current edge and every later edge about the same
                // pivot.
                for (int subI = i; subI < succeedingEdges.Count; subI++)
                {
                    Edge edge = succeedingEdges[subI];
                    EdgeConverter.RotateEdge(edge, fromPoint, correctorRotation);

                    if (i == subI)
                    {
                        var measuredAngleAfterRotation = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(
                            VectorExtensions2.SignedAngle2D(EdgeConverter.ToDirection2D(edge), EdgeConverter.ToDirection2D(referenceEdge)), false));
                        Diagnostics.LogDetailed($"Edge {edge.Id} Angle after rotation: {measuredAngleAfterRotation:0.00}°");
                    }
                }
                
                // Rotate also all Edges that should be ignored:
                var ignoreEdgesSucceedingCurrentEdge = ignoreEdges.Where(edge => edge.SourcePoints[0].Timestamp > currentEdgeCreatedAt);
                foreach (var ignoreEdge in ignoreEdgesSucceedingCurrentEdge)
                {
                    EdgeConverter.RotateEdge(ignoreEdge, fromPoint, correctorRotation);
                }
            }
        }
    }
     /// <summary>
     /// Snaps each edge against a fixed vector instead of an edge. Edges are handled in order, and
     /// each correction also turns all later edges about the current edge's start. Later angles are
     /// therefore measured after earlier turns. Source points are not required here and ignore
     /// edges are not moved.
     /// </summary>
     internal void RotateEdgesToVector(List<Edge> edges, Vector2 referenceVector)
    {
        for (int i = 0; i < edges.Count; i++)
        {
            Edge currentEdge = edges[i];
            
            var angleInDegrees = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(
                VectorExtensions2.SignedAngle2D(EdgeConverter.ToDirection2D(currentEdge), referenceVector), false));
            
            var correctionInDegrees = SnapWindowFactory.SnapToWindows(SnapTargets, angleInDegrees);
            
            var correctionInDegreesDelta = SnapWindowFactory.WrapAngleDifference(angleInDegrees, correctionInDegrees);
                
            if (correctionInDegreesDelta != 0)
            {
                Diagnostics.LogDetailed($"Edge {currentEdge.Id} Current:{angleInDegrees:0.00}° Target:{correctionInDegrees:0.00}° Correction: {correctionInDegreesDelta:0.00}°");

                var fromPoint = VectorExtensions2.ToVector2(currentEdge.StartXyz ?? currentEdge.EndXyz);
                // In System.Numerics, a quaternion built from roll alone is a rotation about the Z
                // axis.
                var correctorRotation = Quaternion.CreateFromYawPitchRoll(0f, 0f, AngleExtensions.ToRadians(correctionInDegreesDelta));
                
                for (int subI = i; subI < edges.Count; subI++)
                {
                    Edge edge = edges[subI];
                    EdgeConverter.RotateEdge(edge, fromPoint, correctorRotation);

                    if (i == subI)
                    {
                        var measuredAngleAfterRotation = AngleExtensions.Normalize360(AngleExtensions.ToDegrees(
                            VectorExtensions2.SignedAngle2D(EdgeConverter.ToDirection2D(edge), referenceVector), false));
                        Diagnostics.LogDetailed($"Edge {edge.Id} Angle after rotation: {measuredAngleAfterRotation:0.00}°");
                    }
                }
                
                // For reference vector, we do not care about ignore-Edges and snow-balls:
            }
        }
    }
     /// <summary>
     /// Moves the outline so the first edge starts at the origin. It acts only when the first
     /// source point of the first edge has exactly the same XY as that edge's start; otherwise, or
     /// when source points or a start are missing, nothing moves. Every edge shifts by the negated
     /// start, so a start of (2, 3, 0) shifts all edges by (-2, -3, 0).
     /// </summary>
     internal static void CloseLoopAtOrigin(ref List<Edge> edges)
    {
        // Apply has already returned on an empty list, so index 0 exists on that path.
        var firstEdge = edges[0];

        if (firstEdge.SourcePoints is null || firstEdge.SourcePoints.Count == 0)
            return;

        if (!firstEdge.StartXyz.HasValue)
            return;
        
        var firstPointOfFirstEdgeXy = VectorExtensions2.ToVector2(firstEdge.SourcePoints[0].XYZ);
        var xyzXyZeroOfFirstEdgeXy = VectorExtensions2.ToVector2(firstEdge.StartXyz.Value);

        if (firstPointOfFirstEdgeXy != xyzXyZeroOfFirstEdgeXy)
            return; // We cannot move-back Edges!

        var amount = -firstEdge.StartXyz.Value;
        foreach (var currentEdge in edges)
        {
            EdgeConverter.TranslateEdge(currentEdge, amount);
        }
        
        // For appearances, manually align the first and last Vertices of origin
        edges[0].StartXyz = Vector3.Zero;
        
        // The last end is set to exact zero only when it is already approximately there, closing
        // the loop without pulling a distant endpoint.
        if (VectorExtensions2.ApproximatelyEquals3D(edges[^1].EndXyz, Vector3.Zero, null))
        {
            edges[^1].EndXyz = Vector3.Zero;
        }
    }
    
    /// <summary>
    /// Joins each edge to the next for indices 0 through Count-2, so the last edge is not paired
    /// with the first here. A single edge leaves the loop with nothing to do.
    /// </summary>
    internal static void JoinAdjacentWalls(List<Edge> edges)
    {
        var numberOfEdgesMinusOne = edges.Count - 1;
        for (int i = 0; i < numberOfEdgesMinusOne; i++)
        {
            Edge currentEdge = CircularListExtensions.WrapItem(edges, i);
            Edge nextEdge = CircularListExtensions.NextItem(edges, i);
            
            JoinWallPair(currentEdge, nextEdge);
        }
    }
    
    /// <summary>
    /// Both edges must be walls or InvalidDataException is thrown. When B has no start, or A's end
    /// and B's start differ exactly in XY, both points move to where the two lines cross. With no
    /// crossing, A's end is kept and B's start is set to it. The Z of the shared point becomes 0.
    /// </summary>
    internal static void JoinWallPair(Edge edgeA, Edge edgeB)
    {
        if (edgeA.Type != Edge.EdgeType.Wall || edgeB.Type != Edge.EdgeType.Wall)
            throw new InvalidDataException("TODO! Only Wall-edges are currently supported");
        
        var edgeAVertex1Xy = edgeA.EndXy;
        var edgeBVertex0Xy = edgeB.StartXy;

        if (edgeBVertex0Xy is null || edgeAVertex1Xy != edgeBVertex0Xy.Value)
        {

            var irA = EdgeConverter.ToLine(edgeA);
            var irB = EdgeConverter.ToLine(edgeB);
            var intersection = LineIntersections.Intersect(
                irA, 
                irB);
            
            var insertion = intersection ?? edgeA.EndXy;
            edgeA.EndXy = insertion;
            edgeA.EndXyz = VectorExtensions2.ToVector3(insertion, 0f);

            edgeB.StartXy = insertion;
            edgeB.StartXyz = VectorExtensions2.ToVector3(insertion, 0f);
        }
    }

    /// <summary>
    /// Puts the first edge's start and the last edge's end on the crossing of their lines, closing
    /// the outline. If the lines give no intersection, the start point of the first line is used.
    /// The list needs at least one edge.
    /// </summary>
    internal void SnapEndpointsToIntersection(List<Edge> edges)
    {
        var irStart = EdgeConverter.ToLine(edges[0]);
        var irEnd = EdgeConverter.ToLine(edges[^1]);
        var intersection = LineIntersections.Intersect(
            irStart, 
            irEnd);
        
        var insertion = intersection ?? irStart.StartPoint;
        edges[0].StartXyz = VectorExtensions2.ToVector3(insertion, 0f);
        edges[^1].EndXyz = VectorExtensions2.ToVector3(insertion, 0f);
    }
}
