/*
 * Builds an output FloorPlan from RoomData rooms and CoreWall walls. The constructors fill Rooms
 * from a Measurement's aligned layers, from ready rooms plus walls, or from one edge list.
 * BuildFloorPlan turns each CoreWall in Walls into an output wall and each room into an output
 * room that gathers its walls through its Junctions. It then gives every wall the rooms listed in
 * its Sources. Walls and each room's Junctions must be filled before BuildFloorPlan runs, because
 * it only reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SytaRia.Logging;
using SytaRia.Model;
using SytaRia.Model.Core;
using SytaRia.Model.Inputs;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using Edge = SytaRia.Model.Outputs.Edge;
using Room = SytaRia.Model.Outputs.Room;

internal class FloorPlanBuilder : IDisposable
{
    public Measurement Measurement { get; set; }
    public List<RoomData> Rooms { get; set; } = new();
    /// <summary>
    /// Keyed by output wall Id; BuildFloorPlan applies a matching entry's feature type to that
    /// wall.
    /// </summary>
    public Dictionary<int, FeatureType> WallFeatures { get; set; } = new();
    private List<CoreWall> _Walls { get; set; } = new();

    public List<CoreWall> Walls
    {
        get => this._Walls;
        set => this._Walls = value;
    }

    private List<CoreWall> _RoomWalls;

    /// <summary>
    /// Built on first read, one CoreWall per edge of each room, then cached, so rooms added after
    /// that first read never appear here.
    /// </summary>
    public List<CoreWall> RoomWalls => this._RoomWalls ?? (this._RoomWalls = this.Rooms.SelectMany(room => room.Edges.Select(edge => new CoreWall(edge, room))).ToList());

    public FloorPlanBuilder(Measurement measurement)
    {
        Measurement = measurement;
        // The layer index becomes the room id and label, so skipped layers leave gaps: if only
        // layers 0 and 2 are aligned, the rooms get ids 0 and 2 and the labels "Room 1" and "Room
        // 3".
        for (var i = 0; i < measurement.Layers.Count; i++)
        {
            var layer = measurement.Layers[i];
            if (layer.AlignmentStatus != MeasurementLayer.AlignmentStatusEnum.Aligned) continue;
            var edges = layer.GuideEdges.Where(x => x.Type == Edge.EdgeType.Wall).ToList();
            var direction = layer.Direction;
            if (direction == MeasurementDirection.None)
            {
                direction = MeasurementDirection.Clockwise;
            }

            var room = new RoomData(
                id: i,
                label: $"Room {i + 1}",
                edges: edges,
                direction: direction,
                isMeasuring: layer.IsMeasuring,
                anchorEdgeId: layer.AnchorIndex,
                primaryFrame: null
            );
            Rooms.Add(room);
        }

        // The anchor room is the first room owning an edge whose Id equals AnchorEdge, and this
        // search includes the room itself; when nothing matches, AnchorRoom becomes null.
        foreach (var room in Rooms.Where(x => x.AnchorEdge.HasValue))
        {
            var referenceRoom = Rooms.FirstOrDefault(x => x.Edges.Any(y => y.Id == room.AnchorEdge));
            room.AnchorRoom = referenceRoom?.Id;
        }

        foreach (var room in Rooms)
        {
            var edgeStrs = room.Edges.Select(x => $"{x.Id} ({x.WallFeature})").ToList();
            var edgeDescr = $" {room.Edges.Count} egdes: ({string.Join(", ", edgeStrs)})";
            var anchorDescr = String.Empty;
            if (room.AnchorEdge != null)
            {
                anchorDescr += $" (Anchor edge: {room.AnchorEdge}, Anchor room: {room.AnchorRoom})";
            }

            Diagnostics.LogDetailed($"---- {room.Name} ----\n{edgeDescr}{anchorDescr}");
        }
    }

    //Creates a new core from a single polygon
    public FloorPlanBuilder(RoomData room, List<CoreWall> walls)
    {
        Measurement = new Measurement();
        Rooms.Add(room);
        // This first read of RoomWalls builds the cache from the room's edges, so the given walls
        // are appended after the generated ones.
        RoomWalls.AddRange(walls);
    }

    public FloorPlanBuilder(List<RoomData> rooms, List<CoreWall> walls)
    {
        Measurement = new Measurement();
        Rooms.AddRange(rooms);
        RoomWalls.AddRange(walls);
    }

    //Creates a new core from a single polygon
    public FloorPlanBuilder(List<Edge> singleLayerEdges)
    {
        Measurement = new Measurement();
        var direction = EdgeConverter.GetMeasurementDirection(singleLayerEdges);
        if (direction == MeasurementDirection.None)
        {
            direction = MeasurementDirection.Clockwise;
        }

        var room = new RoomData(
            id: 0,
            label: $"Room 1",
            edges: singleLayerEdges,
            direction: direction,
            isMeasuring: true,
            anchorEdgeId: null,
            primaryFrame: null
        );
        Rooms.Add(room);
    }

    public SytaRia.Model.Outputs.FloorPlan BuildFloorPlan()
    {
        var roomIdsForEachRoomCo = ConvertCoreRoomsIndexesToFpRooms();
        var allEdges = ConvertCorePathsToFpWalls();
        var allRooms = ConvertFpRoomsToFpRooms(allEdges);
        // The index names a wall; roomIdsForEachRoomCo and allEdges are both built by walking
        // Walls in order, so the same index refers to the same wall in each.
        for (var iRm = 0; iRm < allEdges.Count; iRm++)
        {
            var edge = allEdges[iRm];
            edge.Type = Edge.EdgeType.Wall;
            if (WallFeatures.TryGetValue(edge.Id, out var type))
            {
                edge.SetFeatureType(type);
            }

            // Each room index must be valid; a source room missing from Rooms yields -1 from
            // IndexOf, and indexing allRooms with that throws.
            var rooms = roomIdsForEachRoomCo[iRm].Select(x => allRooms[x]).ToList();
            edge.SetRooms(rooms); //Set parent rooms on wall
        }

        return new SytaRia.Model.Outputs.FloorPlan(allRooms, allEdges);
    }

    private Dictionary<int, List<int>> ConvertCoreRoomsIndexesToFpRooms()
    {
        var ids = new Dictionary<int, List<int>>();
        for (int i = 0; i < Walls.Count; i++)
        {
            ids[i] = new List<int>();
            foreach (var ax in Walls[i].Sources)
            {
                // RoomData does not override Equals, so this matches the same instance. Output
                // rooms come in the same order as Rooms, so the index also selects the converted
                // room.
                int neighborIndex = Rooms.IndexOf(ax);
                ids[i].Add(neighborIndex);
            }
        }

        return ids;
    }

    private List<SytaRia.Model.Outputs.Walls.Wall> ConvertCorePathsToFpWalls()
    {
        var allWalls = new List<SytaRia.Model.Outputs.Walls.Wall>();
        foreach (CoreWall path in Walls)
        {
            SytaRia.Model.Outputs.Walls.Wall wall = path.ToWall();
            allWalls.Add(wall);
        }

        return allWalls;
    }

    private List<SytaRia.Model.Outputs.Room> ConvertFpRoomsToFpRooms(List<SytaRia.Model.Outputs.Walls.Wall> allWalls)
    {
        var allRooms = new List<SytaRia.Model.Outputs.Room>();
        foreach (RoomData cr in this.Rooms)
        {
            List<SytaRia.Model.Outputs.Walls.Wall> walls = new List<SytaRia.Model.Outputs.Walls.Wall>();
            foreach (WallJunction junction in cr.Junctions)
            {
                var wallId = junction.Wall.Id;
                // Single requires exactly one output wall with this Id and throws when there are
                // none or several.
                SytaRia.Model.Outputs.Walls.Wall wall = allWalls.Single(x => x.Id == wallId);
                walls.Add(wall);
            }

            var room = new SytaRia.Model.Outputs.Room(
                cr.Id,
                cr.Name,
                cr.Direction,
                walls,
                cr.Outline);
            allRooms.Add(room);
        }

        return allRooms;
    }

    public void Dispose()
    {
        // Only Rooms is reset to a new empty list; Walls, WallFeatures and the cached RoomWalls
        // are left as they are.
        Rooms = new();
    }
}
