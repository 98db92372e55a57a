/*
 * Builds one wall between rooms, either from a room's Edge or from a PlanEdge, and turns it into
 * an output Wall or one of its subtypes. The expected order is AddHalf until two halves are
 * present, then BuildHalfFunctions, ResolveEndpoints, ComputeOutlines and finally ToWall.
 * ComputeOutlines reads the HalfFunctions that BuildHalfFunctions fills and the aux endpoints that
 * ResolveEndpoints stores on CenterFunction. CenterFunction is shared, mutable state:
 * ResolveEndpoints sets its aux endpoints and Orient may reverse it. Only the PlanEdge constructor
 * sets CenterFunction itself; otherwise it must be assigned through the property.
 */
using System.Numerics;
using SytaRia.Logging;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Model.Sortables;

internal class CoreWall : ISortable2
{
    /// <summary>
    /// Starts at -1 to mean "unset"; ToWall rejects any negative Id, and the PlanEdge constructor
    /// copies the edge's SortIndex here.
    /// </summary>
    private int _id = -1;
    public int Id { get => _id; set => _id = value; }
    public Edge? SourceEdge { get; set; }
    /// <summary>
    /// Set only by the Edge constructor, as the quadrants of the edge line's unit normal (left) and
    /// unit direction (right).
    /// </summary>
    public Quadrant LeftBoundary { get; set; }
    public Quadrant RightBoundary { get; set; }
    public List<RoomData> Sources { get; set; }
    public LinearFunction? LeftFunction { get; set; }
    public LinearFunction? CenterFunction { get; set; }
    /// <summary>
    /// Holds the wall's halves under AddHalf's rules; ResolveEndpoints, BuildHalfFunctions and
    /// ToWall all need exactly two.
    /// </summary>
    public List<WallSegment> WallHalves { get; private set; } = new();
    /// <summary>
    /// Pairs each half's room with its ReverseLine in WallHalves order; ComputeOutlines treats
    /// entry 0 as the right side and entry 1 as the left.
    /// </summary>
    public List<KeyValuePair<RoomData, LinearFunction>> HalfFunctions { get; set; } = new();
    public FeatureType Feature { get; set; } = FeatureType.Wall;
    /// <summary>
    /// Per-room thickness offsets; the Edge constructor stores only a nonzero offset, while the
    /// PlanEdge constructor assigns edge.Weights wholesale.
    /// </summary>
    public Dictionary<RoomData, float> Thicknesses { get; set; } = new Dictionary<RoomData, float>();

    /// <summary>
    /// These four point lists stay empty until ComputeOutlines fills them, so ToWall before
    /// ComputeOutlines passes empty outlines.
    /// </summary>
    public List<Vector2> OuterOutline { get; set; } = new List<Vector2>();
    public List<Vector2> InnerOutline { get; set; } = new List<Vector2>();
    public List<Vector2> StartCap { get; set; } = new List<Vector2>();
    public List<Vector2> EndCap { get; set; } = new List<Vector2>();
    /// <summary>
    /// Nullable, unlike EndPoint; only the PlanEdge constructor and SetEndpoints assign these two.
    /// </summary>
    public Vector2? StartPoint { get; private set; }
    public Vector2 EndPoint { get; private set; }

    /// <summary>
    /// Starts the wall with a single source room and no CenterFunction; Feature stays Wall unless
    /// the edge carries a WallFeature value.
    /// </summary>
    public CoreWall(Edge edge, RoomData room)
    {
        this.SourceEdge = edge;
        var function = EdgeConverter.ToLine(edge);
        this.LeftBoundary = VectorExtensions2.Quadrant(function.UnitNormal);
        this.RightBoundary = VectorExtensions2.Quadrant(function.UnitDirection);

        this.Sources = new List<RoomData> { room };

        this.Feature = FeatureType.Wall;
        if (edge.WallFeature != null)
        {
            this.Feature = edge.WallFeature.GetValueOrDefault();
        }

        // A zero offset is not recorded, so that room simply has no entry in Thicknesses.
        if (edge.WallThicknessOffset != 0f)
        {
            this.Thicknesses[room] = edge.WallThicknessOffset;
        }
    }

    /// <summary>
    /// Needs at least two nodes; node 0 becomes the center line's start and node 1 its end, and
    /// Sources starts empty.
    /// </summary>
    public CoreWall(PlanEdge edge)
    {
        this.Id = edge.SortIndex;
        var endPoint = edge.Nodes[0].Position;
        var endPoint2 = edge.Nodes[1].Position;
        this.CenterFunction = new LinearFunction(endPoint, endPoint2);
        this.Sources = new List<RoomData>();
        this.Feature = edge.FeatureType;
        this.StartPoint = edge.Nodes[0].Position;
        this.EndPoint = edge.Nodes[1].Position;
        this.Thicknesses = edge.Weights;
    }

    /// <summary>
    /// Throws once two halves already belong to rooms other than the given one. A half with a null
    /// room acts as a placeholder: if the list already has two halves, the placeholder is removed
    /// before the new half is added. For example, halves [A, null] plus B gives [A, B], while [A,
    /// B] plus C throws. If more than one half has a null room, SingleOrDefault throws.
    /// </summary>
    public void AddHalf(RoomData room, WallSegment wallHalf)
    {
        if (this.WallHalves.Count(P => P.Room != null && P.Room != room) == 2)
        {
            throw new InvalidOperationException($"Wall halves already fully defined for CoreWall {this.SourceEdge?.Id}");
        }

        var existingWallHalf = this.WallHalves.SingleOrDefault(P => P.Room == null);
        if (existingWallHalf != null && this.WallHalves.Count == 2)
        {
            this.WallHalves.Remove(existingWallHalf);
        }
        this.WallHalves.Add(wallHalf);
    }

    public void BuildHalfFunctions()
    {
        // Requires exactly two halves; the list is rebuilt from scratch, so repeated calls do not
        // accumulate entries.
        if (this.WallHalves.Count != 2)
        {
            throw new InvalidOperationException($"Both WallHalves must be defined for wall: {this.SourceEdge?.Id}");
        }

        this.HalfFunctions = new List<KeyValuePair<RoomData, LinearFunction>>();
        foreach (var wallHalf in this.WallHalves)
        {
            this.HalfFunctions.Add(new KeyValuePair<RoomData, LinearFunction>(wallHalf.Room, wallHalf.ReverseLine));
        }
    }

    public void ResolveEndpoints()
    {
        // Unlike the other steps, missing halves or a missing center line only log and return,
        // leaving the aux endpoints unchanged.
        if (this.WallHalves.Count != 2)
        {
            Diagnostics.LogDetailed($"Both WallHalves must be defined for wall: {this.SourceEdge?.Id}");
            return;
        }
        if (this.CenterFunction == null)
        {
            Diagnostics.LogDetailed($"CenterFunction must be defined for wall: {this.SourceEdge?.Id}");
            return;
        }
        var linearFunctions = new List<LinearFunction>();
        foreach (var wallHalf in WallHalves)
        {
            // Each wall half is rebuilt from its own line and oriented along the CenterFunction.
            var startPoint = wallHalf.Reversed ? wallHalf.ReverseLine.EndPoint : wallHalf.ReverseLine.StartPoint;
            // When a half is flagged Reversed, the ends of its ReverseLine are swapped before the
            // line is rebuilt.
            var endPoint = wallHalf.Reversed ? wallHalf.ReverseLine.StartPoint : wallHalf.ReverseLine.EndPoint;
            LinearFunction halfFunction = new LinearFunction(startPoint, endPoint);
            LineIntersections.OrientAlong(halfFunction, this.CenterFunction);
            linearFunctions.Add(halfFunction);
        }

        List<Vector2> startPoints = new List<Vector2> { this.CenterFunction.StartPoint };
        List<Vector2> endPoints = new List<Vector2> { this.CenterFunction.EndPoint };

        foreach (var wallHalf in linearFunctions)
        {
            // The ends of each wall half are projected onto the CenterFunction.
            var first1 = wallHalf.StartPoint;
            var first2 = wallHalf.EndPoint;

            // Projecting puts every candidate on the center line, so distances between candidates
            // are measured along one line.
            var start1 = LineIntersections.ProjectOnto(first1, this.CenterFunction);
            var start2 = LineIntersections.ProjectOnto(first2, this.CenterFunction);

            startPoints.Add(start1);
            endPoints.Add(start2);
        }

        // Calculate distances between candidate start and end points
        var distances = new List<(Vector2 start, Vector2 end, float distance)>();

        // Candidates are the center's own start and end plus one projected start and one projected
        // end per half, giving 3×3 = 9 pairs. The distance is unsigned, so a pair whose start lies
        // past its end is ranked by its absolute gap.
        foreach (var startPoint in startPoints)
        {
            foreach (var endPoint in endPoints)
            {
                var distance = (endPoint - startPoint).Length();
                distances.Add((startPoint, endPoint, distance));
            }
        }

        // Sort by distance and take the shortest
        var closestPoints = distances.OrderBy(d => d.distance).First();

        // The shortest pair becomes the aux span. For example, with the center from (0,0) to
        // (10,0) and halves projecting to (2,0)-(8,0) and (1,0)-(9,0), the smallest distance is 6,
        // from (2,0) to (8,0), which is the stretch all three share. OrderBy is stable, so ties
        // keep the earliest pair, which favours the center's own points.
        this.CenterFunction.SetAuxEndpoints(closestPoints.start, closestPoints.end);
    }

    public void ComputeOutlines()
    {
        // Also relies on HalfFunctions holding at least two entries, or the index access throws,
        // and on the aux points set by ResolveEndpoints.
        if (this.CenterFunction == null)
        {
            throw new InvalidOperationException("Cannot define outlines if CenterFunction is null");
        }

        var startPoint = this.CenterFunction.StartPoint;
        var endPoint = this.CenterFunction.EndPoint;

        // Each side line is re-oriented along the center so that its StartPoint lies at the same
        // end as the center's start.
        var orientedWallHalf = this.HalfFunctions[0];
        var halfFunction = new LinearFunction(orientedWallHalf.Value.StartPoint, orientedWallHalf.Value.EndPoint);
        LineIntersections.OrientAlong(halfFunction, this.CenterFunction);

        var right1 = halfFunction.StartPoint;
        var right2 = halfFunction.EndPoint;

        var orientedWallHalfMirror = this.HalfFunctions[1];
        var halfMirrorFunction = new LinearFunction(orientedWallHalfMirror.Value.StartPoint, orientedWallHalfMirror.Value.EndPoint);
        LineIntersections.OrientAlong(halfMirrorFunction, this.CenterFunction);

        var left1 = halfMirrorFunction.StartPoint;
        var left2 = halfMirrorFunction.EndPoint;

        Vector2 midline1, midline2;
        // When the aux points coincide, the midline collapses to one point, so no line is built
        // from two equal points.
        if (!VectorExtensions2.ApproximatelyEquals2D(this.CenterFunction.StartAuxPoint, this.CenterFunction.EndAuxPoint, null))
        {
            var midFunction = new LinearFunction(this.CenterFunction.StartAuxPoint, this.CenterFunction.EndAuxPoint);
            LineIntersections.OrientAlong(midFunction, this.CenterFunction);
            midline1 = midFunction.StartPoint;
            midline2 = midFunction.EndPoint;
        }
        else
        {
            midline1 = midline2 = this.CenterFunction.StartAuxPoint;
        }

        // Dropping the midline ends perpendicularly onto each side gives the inner rectangle's
        // corners on the right and left faces.
        var midline1OnRight = LineIntersections.ProjectOnto(midline1, halfFunction);
        var midline2OnRight = LineIntersections.ProjectOnto(midline2, halfFunction);
        var midline1OnLeft = LineIntersections.ProjectOnto(midline1, halfMirrorFunction);
        var midline2OnLeft = LineIntersections.ProjectOnto(midline2, halfMirrorFunction);

        // The ring walks center start, along the right face, center end, then back along the left
        // face; consecutive duplicates are dropped, for example where a face end meets the center
        // end.
        this.OuterOutline = VectorExtensions2.RemoveConsecutiveDuplicates(new List<Vector2>
        {
            startPoint,
            right1,
            right2,
            endPoint,
            left2,
            left1
        });

        // Same ring pattern as the outer outline, but spanning only the aux segment between the
        // two midline points.
        this.InnerOutline = VectorExtensions2.RemoveConsecutiveDuplicates(new List<Vector2>
        {
            midline1,
            midline1OnRight,
            midline2OnRight,
            midline2,
            midline2OnLeft,
            midline1OnLeft
        });

        // The start cap is built only when the wall's start differs from the aux start at the
        // center, on the right or on the left; otherwise it stays empty.
        if (!(VectorExtensions2.ApproximatelyEquals2D(startPoint, midline1, null)
            && VectorExtensions2.ApproximatelyEquals2D(right1, midline1OnRight, null)
            && VectorExtensions2.ApproximatelyEquals2D(left1, midline1OnLeft, null)))
        {
            // A side's pair is left out when both the center and that side already coincide. For
            // example, if startPoint equals midline1 and right1 equals midline1OnRight but the
            // left side differs, the cap is startPoint, midline1, midline1OnLeft, left1.
            var rightPoints = VectorExtensions2.ApproximatelyEquals2D(startPoint, midline1, null)
                && VectorExtensions2.ApproximatelyEquals2D(right1, midline1OnRight, null)
                ? new List<Vector2>()
                : new List<Vector2> { right1, midline1OnRight };
            var leftPoints = VectorExtensions2.ApproximatelyEquals2D(startPoint, midline1, null)
                && VectorExtensions2.ApproximatelyEquals2D(left1, midline1OnLeft, null)
                ? new List<Vector2>()
                : new List<Vector2> { midline1OnLeft, left1 };

            var startCap = new List<Vector2> { startPoint };
            startCap.AddRange(rightPoints);
            startCap.Add(midline1);
            startCap.AddRange(leftPoints);
            this.StartCap = VectorExtensions2.RemoveConsecutiveDuplicates(startCap);
        }
        else
        {
            this.StartCap = new List<Vector2>();
        }

        // Mirrors the start cap at the far end, with the ring starting at midline2 and the side
        // pairs listed in reverse order.
        if (!(VectorExtensions2.ApproximatelyEquals2D(endPoint, midline2, null)
            && VectorExtensions2.ApproximatelyEquals2D(right2, midline2OnRight, null)
            && VectorExtensions2.ApproximatelyEquals2D(left2, midline2OnLeft, null)))
        {
            var rightPoints = VectorExtensions2.ApproximatelyEquals2D(endPoint, midline2, null)
                && VectorExtensions2.ApproximatelyEquals2D(right2, midline2OnRight, null)
                ? new List<Vector2>()
                : new List<Vector2> { midline2OnRight, right2 };
            var leftPoints = VectorExtensions2.ApproximatelyEquals2D(endPoint, midline2, null)
                && VectorExtensions2.ApproximatelyEquals2D(left2, midline2OnLeft, null)
                ? new List<Vector2>()
                : new List<Vector2> { left2, midline2OnLeft };

            var endCap = new List<Vector2> { midline2 };
            endCap.AddRange(rightPoints);
            endCap.Add(endPoint);
            endCap.AddRange(leftPoints);
            this.EndCap = VectorExtensions2.RemoveConsecutiveDuplicates(endCap);
        }
        else
        {
            this.EndCap = new List<Vector2>();
        }
    }

    public Wall ToWall()
    {
        // Preconditions are an assigned Id, a center line, two halves and a Feature other than
        // None; outlines are not checked.
        if (Id < 0)
        {
            throw new InvalidOperationException("Cannot create wall from CoreWall whose ID has not been set");
        }
        if (CenterFunction == null)
        {
            throw new InvalidOperationException("Cannot create Wall from CoreWall whose CenterFunction has not been set");
        }
        if (WallHalves.Count != 2)
        {
            throw new InvalidOperationException("Cannot create Wall unless both WallHalves have been defined");
        }
        if (Feature == FeatureType.None)
        {
            throw new NotSupportedException("Cannot create Wall from the \"None\" FeatureType");
        }

        var startPoint = CenterFunction.StartPoint;
        var endPoint = CenterFunction.EndPoint;
        var wallType = WallUtilities.GetWallType(this);
        // The reported offset is the sum of both halves' thicknesses, not one half's.
        var wallHalfOffset = WallHalves.Sum(x => x.Thickness);
        var wallOutline = OuterOutline;

        // Door, Window and Stairs also carry the aux span, inner outline and caps; Contradiction
        // takes no Feature argument, and every other feature, including Wall, becomes a plain
        // Wall.
        if (Feature == FeatureType.Door)
        {
            var startAuxPoint = CenterFunction.StartAuxPoint;
            var endAuxPoint = CenterFunction.EndAuxPoint;
            var innerPoints = this.InnerOutline;
            var startCapPoints = this.StartCap;
            var endCapPoints = this.EndCap;
            return new Door(Id, startPoint, endPoint, Feature, wallType, wallHalfOffset, wallOutline,
                startAuxPoint, endAuxPoint, innerPoints, startCapPoints, endCapPoints);
        }
        else if (Feature == FeatureType.Window)
        {
            var startAuxPoint = CenterFunction.StartAuxPoint;
            var endAuxPoint = CenterFunction.EndAuxPoint;
            var innerPoints = this.InnerOutline;
            var startCapPoints = this.StartCap;
            var endCapPoints = this.EndCap;
            return new Window(Id, startPoint, endPoint, Feature, wallType, wallHalfOffset, wallOutline,
                startAuxPoint, endAuxPoint, innerPoints, startCapPoints, endCapPoints);
        }
        else if (Feature == FeatureType.Stairs)
        {
            var startAuxPoint = CenterFunction.StartAuxPoint;
            var endAuxPoint = CenterFunction.EndAuxPoint;
            var innerPoints = this.InnerOutline;
            var startCapPoints = this.StartCap;
            var endCapPoints = this.EndCap;
            return new StairOpening(Id, startPoint, endPoint, Feature, wallType, wallHalfOffset, wallOutline,
                startAuxPoint, endAuxPoint, innerPoints, startCapPoints, endCapPoints);
        }
        else if (Feature == FeatureType.Contradiction)
        {
            return new Contradiction(Id, startPoint, endPoint, wallType, wallHalfOffset, wallOutline);
        }
        else
        {
            return new Wall(Id, startPoint, endPoint, Feature, wallType, wallHalfOffset, wallOutline);
        }
    }

    /// <summary>
    /// Reverses CenterFunction when the end that the quadrant ranks first is not its start.
    /// PositiveY puts the larger X first, NegativeY the smaller Y, PositiveX the larger Y, and
    /// every other quadrant the smaller X. For example, a center from (0,0) to (5,0) under
    /// PositiveY ranks (5,0) first, so the line is reversed. Stable sorting means equal keys keep
    /// the start first and cause no reversal.
    /// </summary>
    public void Orient(Quadrant quadrant)
    {
        if (this.CenterFunction == null)
        {
            throw new InvalidOperationException("Cannot orient CoreWall if LinearFunction is null");
        }
        List<Vector2> centerPoints = new List<Vector2> { this.CenterFunction.StartPoint, this.CenterFunction.EndPoint };
        switch (quadrant)
        {
            case Quadrant.PositiveY:
                var northPoints = new List<Vector2>();
                northPoints.AddRange(centerPoints.OrderByDescending(X => X.X));
                centerPoints = northPoints;
                break;

            case Quadrant.NegativeY:
                var southPoints = new List<Vector2>();
                southPoints.AddRange(centerPoints.OrderBy(X => X.Y));
                centerPoints = southPoints;
                break;

            case Quadrant.PositiveX:
                var eastPoints = new List<Vector2>();
                eastPoints.AddRange(centerPoints.OrderByDescending(X => X.Y));
                centerPoints = eastPoints;
                break;

            default:
                var westPoints = new List<Vector2>();
                westPoints.AddRange(centerPoints.OrderBy(X => X.X));
                centerPoints = westPoints;
                break;
        }

        if (centerPoints[0] != this.CenterFunction.StartPoint)
        {
            this.CenterFunction.Reverse();
        }
    }

    /// <summary>
    /// Changes only the StartPoint and EndPoint properties; CenterFunction and its aux points are
    /// left as they are.
    /// </summary>
    public void SetEndpoints(Vector2? a, Vector2 b)
    {
        this.StartPoint = a;
        this.EndPoint = b;
    }

    public override string ToString()
    {
        // Prints the Id and the center line's endpoints to two decimals; a null center prints
        // empty parentheses.
        return $"({this.Id}): ({this.CenterFunction?.StartPoint:0.00}) => ({this.CenterFunction?.EndPoint:0.00})";
    }
}
