/*
 * Represents a point on the outline where two wall sections meet. It is built with the current
 * section and the previous one, and stores the point, both sections, and an Index that reads -1
 * until SetSlot sets it.
 */
using System.Collections.Generic;
using System.Numerics;

class Joint : Junction, ISegmentGroup
{
    private int _order = -1;
    
    private readonly Vector2 _wallPoint;
    
    private readonly System.Collections.Generic.List<FloorSection> _detectedWalls;
     
     public Joint(Vector2 wallPoint, FloorSection wall, FloorSection lastWall)
     {
         _wallPoint = wallPoint;
         // Order is the given wall first, then lastWall; the list is exposed through Segments.
         _detectedWalls = new List<FloorSection>(2) { wall, lastWall };
     }
    
    public int Index
    {
        get => _order;
        private set => _order = value;
    }

    public Vector2 Position
    {
        get => _wallPoint;
        private init => _wallPoint = value;
    }

    public List<FloorSection> Segments
    {
        get => _detectedWalls;
        private init => _detectedWalls = value;
    }

    public void SetSlot(int order)
    {
        Index = order;
    }
}
