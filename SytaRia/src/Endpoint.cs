/*
 * Represents a point on the room outline that is built with a single wall section. It stores that
 * point, the section list, and an Index that reads -1 until SetSlot assigns one.
 */
using System.Collections.Generic;
using System.Numerics;

class Endpoint : Junction, ISegmentGroup
{
    private int _order = -1;

    private readonly Vector2 _wallPoint;
    
    private readonly System.Collections.Generic.List<FloorSection> _walls;

    
    public Endpoint(Vector2 wallPoint, FloorSection wall)
    {
        _wallPoint = wallPoint;
        // The list starts with exactly one section, but it is exposed through Segments and can be
        // changed from outside.
        _walls = new List<FloorSection>(1) { wall };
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
        get => _walls;
        private init => _walls = value;
    }

    public void SetSlot(int order)
    {
        Index = order;
    }
}
