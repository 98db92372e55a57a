/*
 * Holds a settable 2D Position and Direction. Mirror.UpdateStartFromRay reads only the Position of
 * two control points, using them to define a ray.
 */
using System.Numerics;

class ControlPoint
{
    private System.Numerics.Vector2 _position;
    
    private System.Numerics.Vector2 _direction;

    public System.Numerics.Vector2 Position
    {
        get => _position;
        set => _position = value;
    }

    public System.Numerics.Vector2 Direction
    {
        get => _direction;
        set => _direction = value;
    }

    public ControlPoint() { }

    /// <summary>
    /// Both vectors start out equal to the given coordinates.
    /// </summary>
    public ControlPoint(float p0x, float p0y)
    {
        Position = new Vector2(p0x, p0y);
        Direction = new Vector2(p0x, p0y);
    }
}
