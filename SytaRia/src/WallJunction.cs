/*
 * An immutable link between a CoreWall and its 2D start, end and center points plus an optional
 * thickness; FloorPlanBuilder reads only Wall, matching its Id against the output walls.
 */
using System.Numerics;


    internal readonly struct WallJunction
    {
        public WallJunction(CoreWall wall, Vector2 start, Vector2 end, Vector2 center, float? thickness)
        {
            Wall = wall;
            Start = start;
            End = end;
            Center = center;
            Thickness = thickness;
        }

        public CoreWall Wall { get; private init; }
        public Vector2 Start { get; private init; }
        public Vector2 End { get; private init; }
        public Vector2 Center { get; private init; }
        public float? Thickness { get; private init; }
    }
