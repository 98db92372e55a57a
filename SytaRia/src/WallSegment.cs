using System.Numerics;

/// <summary>
/// One half of a wall as seen from one side: Line runs along the wall centre in the room's walking
/// order and ReverseLine is the face Thickness away along Offset. Room is null for the outside.
/// </summary>
internal class WallSegment : ReversibleSegment
{
    public WallSegment(RoomData room, CoreWall wall, LinearFunction line, Vector2 offset, float thickness)
        : base(line.StartPoint, line.EndPoint)
    {
        Room = room;
        Wall = wall;
        Line = line;
        Offset = offset;
        Thickness = thickness;
        ReverseLine = new LinearFunction(line.StartPoint + offset * thickness, line.EndPoint + offset * thickness);
    }

    public RoomData Room { get; }
    public CoreWall Wall { get; }
    public LinearFunction Line { get; }
    public LinearFunction ReverseLine { get; }
    public Vector2 Offset { get; }
    public float Thickness { get; }
    public Vector2 StartExtension { get; set; }
    public Vector2 EndExtension { get; set; }
}
