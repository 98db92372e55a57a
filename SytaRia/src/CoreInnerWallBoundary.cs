/*
 * Pairs a CoreWall with a 2D offset. Construction throws InvalidOperationException when the wall
 * has no CenterFunction, or when that function's start and end points are approximately equal in
 * 2D.
 */
using System;
using System.Numerics;

internal class CoreInnerWallBoundary
{
    public CoreWall Wall { get; set; }
    public Vector2 Offset { get; set; }
    
    public CoreInnerWallBoundary(CoreWall wall, Vector2 offset)
    {
        if (wall.CenterFunction == null)
        {
            throw new InvalidOperationException("Cannot create CoreInnerWallBoundary if CenterFunction is null");
        }

        if (VectorExtensions2.ApproximatelyEquals2D(wall.CenterFunction.StartPoint, wall.CenterFunction.EndPoint, null))
        {
            throw new InvalidOperationException("Cannot create CoreInnerWallBoundary if CoreWall is zero-length");
        }
            
        Wall = wall;
        Offset = offset;
    }
}
