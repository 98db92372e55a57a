using System.Numerics;
using SytaRia.Exceptions;
using SytaRia.Model;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Settings;

/// <summary>
/// The work done between the floor-plan checks: close the rooms, place the wall centres, merge walls
/// that share a centre line, then build the halves, outlines and junctions BuildFloorPlan reads.
/// </summary>
internal static class FloorPlanPhases
{
    /// <summary>
    /// Flattens each room's edges and orders them into one chain; a branching chain throws
    /// BranchingException and a room that does not close throws OpenShapeException. Door, window
    /// and stairs edges are recorded in WallFeatures.
    /// </summary>
    public static void AfterInput(FloorPlanBuilder plan)
    {
        foreach (var room in plan.Rooms)
        {
            room.Edges.ForEach(e => e.RefreshPlanarCoordinates());
            room.Edges = room.Edges.OrderSegments();
            room.IsClosed = EdgeConverter.IsMeasurementClosed(room.Edges);
            if (!room.IsClosed) throw new OpenShapeException(room.Name);
            foreach (var edge in room.Edges.Where(e => e.WallFeature is FeatureType.Door or FeatureType.Window or FeatureType.Stairs))
                plan.WallFeatures[edge.Id] = edge.WallFeature.Value;
        }
    }

    /// <summary>
    /// The centre of each measured wall lies half its thickness behind the measured surface. The
    /// thickness is the one measured for the room, else the interior default.
    /// </summary>
    public static void AfterCompliance(FloorPlanBuilder plan)
    {
        foreach (var wall in plan.RoomWalls)
        {
            var room = wall.Sources[0];
            var thickness = wall.Thicknesses[room] = wall.Thicknesses.TryGetValue(room, out var t) ? MathF.Abs(t) : FloorPlanSettings.InteriorWallThickness;
            var surface = EdgeConverter.ToLine(wall.SourceEdge);
            var offset = -Inward(room, surface) * thickness / 2;
            wall.CenterFunction = new LinearFunction(surface.StartPoint + offset, surface.EndPoint + offset);
        }
    }

    /// <summary>
    /// Walls on one centre line (the pieces of one side, or the two faces of a wall between rooms)
    /// become one plan wall, with the id and feature of its highest priority piece. Each piece takes
    /// the plan wall's id.
    /// </summary>
    public static void AfterWallCenters(FloorPlanBuilder plan)
    {
        plan.Walls = plan.RoomWalls.GroupConnectedWalls().Select(group =>
        {
            var lead = group.OrderBy(w => FloorPlanSettings.FeatureTypePriorities[w.Feature]).First();
            var wall = new CoreWall(lead.SourceEdge, lead.Sources[0])
            {
                Id = lead.SourceEdge.Id,
                CenterFunction = group.Key,
                Sources = group.SelectMany(w => w.Sources).Distinct().ToList(),
                Feature = lead.Feature,
            };
            foreach (var piece in group)
            {
                piece.Id = wall.Id;
                foreach (var (room, t) in piece.Thicknesses) wall.Thicknesses[room] = t;
            }
            return wall;
        }).ToList();
    }

    /// <summary>
    /// Walks each room's plan walls in measured order. Corners are where neighbouring centre lines
    /// cross; the room's half of a wall runs between its corners, its face mitred at both ends, and
    /// the faces give the room outline and junctions. A wall with one room gets an outer half the
    /// same way. Then each wall gets its ends, its opening and its outlines.
    /// </summary>
    public static void AfterConsolidation(FloorPlanBuilder plan)
    {
        foreach (var room in plan.Rooms)
        {
            var walls = new List<CoreWall>();
            foreach (var piece in plan.RoomWalls.Where(w => w.Sources[0] == room))
            {
                var wall = plan.Walls.First(w => w.Id == piece.Id);
                if (walls.LastOrDefault() != wall) walls.Add(wall);
            }
            if (walls.Count > 1 && walls[0] == walls[^1]) walls.RemoveAt(walls.Count - 1);
            var corners = walls.Select((w, i) => LineIntersections.Intersect(walls.PreviousItem(i).CenterFunction, w.CenterFunction) ?? w.CenterFunction.StartPoint).ToList();
            List<WallSegment> inner = [], outer = [];
            for (var i = 0; i < walls.Count; i++)
            {
                var wall = walls[i];
                var line = new LinearFunction(corners[i], corners.NextItem(i));
                if (wall.WallHalves.Count == 0) wall.CenterFunction = line;
                var inward = Inward(room, line);
                inner.Add(new WallSegment(room, wall, line, inward, wall.Thicknesses[room] / 2));
                if (wall.Sources.Count == 1) outer.Add(new WallSegment(null, wall, line, -inward, wall.Thicknesses[room] / 2));
            }
            inner.JoinSegmentEnds().ExtendSegmentEnds().ForEach(s => s.Wall.AddHalf(room, s));
            outer.JoinSegmentEnds().ExtendSegmentEnds().ForEach(s => s.Wall.AddHalf(null, s));
            room.Outline = inner.Select(s => s.ReverseLine.StartPoint).ToList();
            room.Junctions = inner.Select(s => new WallJunction(s.Wall, s.ReverseLine.StartPoint, s.ReverseLine.EndPoint, s.Line.MidPoint, s.Wall.Thicknesses[room])).ToList();
        }

        foreach (var wall in plan.Walls)
        {
            wall.BuildHalfFunctions();
            wall.ResolveEndpoints();
            if (wall.HasOpening())
            {
                // The opening spans the pieces that carry the wall's feature.
                var centre = wall.CenterFunction;
                var ends = plan.RoomWalls.Where(w => w.Id == wall.Id && w.Feature == wall.Feature)
                    .SelectMany(w => new[] { EdgeConverter.GetStart(w.SourceEdge).ToVector2(), w.SourceEdge.EndXy })
                    .Select(p => LineIntersections.ProjectOnto(p, centre))
                    .OrderBy(p => Vector2.Dot(p - centre.StartPoint, centre.EndPoint - centre.StartPoint)).ToList();
                centre.SetAuxEndpoints(ends[0], ends[^1]);
            }
            wall.ComputeOutlines();
        }
    }

    /// <summary>
    /// Unit normal of the line that points into the room, from the room's walking direction.
    /// </summary>
    static Vector2 Inward(RoomData room, LinearFunction line)
    {
        var d = Vector2.Normalize(line.EndPoint - line.StartPoint);
        return room.Direction == MeasurementDirection.AntiClockwise ? new Vector2(-d.Y, d.X) : new Vector2(d.Y, -d.X);
    }
}
