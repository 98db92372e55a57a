/*
 * Walks each wall and finds its 2D start and end, then steps a fraction from 0 to 0.5 by a step
 * sized from the wall length. At each step it computes a pair of points moved inward by that
 * fraction from both ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using SytaRia.Model.Outputs;

internal static class WallSubdivider
{
    public static void SubdivideWalls(List<Edge> edges)
    {
        foreach (Edge wall in edges)
        {
            Vector2 wallend = wall.EndXy;
            // The start falls back to StartXyz projected to 2D, and it throws when neither start
            // value is set.
            Vector2 wallstart = wall.StartXy.HasValue ? wall.StartXy.Value : Vector2.Zero;
            if (!wall.StartXy.HasValue)
            {
                if(wall.StartXyz.HasValue) {
                    wallstart = VectorExtensions2.ToVector2(wall.StartXyz.Value);
                }
                else {
                    throw new NullReferenceException("wall.XY_0 can't be null here");
                }
            }

            float i = 0;
            // With a step distance of 2, a wall of length 7 gives ceil(3.5)=4 parts, a step of
            // 0.25, and fractions 0, 0.25 and 0.5.
            var step = ComputeStepFraction(wall.Length2D(), 2);

            while (i <= 0.5f)
            {
                SplitSegment(wallstart, wallend, i);

                i += step;
            }
        }
    }

    public static void AttachSubdivisions(Edge wall, Vector2 wallstart, List<Edge> allEdges)
    {
    }

    /// <summary>
    /// The second argument is used as the segment's other end point; i=0 returns both ends, and
    /// i=0.5 returns the midpoint twice.
    /// </summary>
    public static (Vector2 pStart, Vector2 pEnd) SplitSegment(Vector2 origin, Vector2 direction, float i)
    {
        if (i is < 0 or > 0.5f)
            throw new ArgumentOutOfRangeException("i must be in range [0,0.5]");
        var discplacementVector = (direction - origin) * i;
        return (
            origin + discplacementVector,
            direction - discplacementVector
        );
    }

    /// <summary>
    /// There are at least 2 parts, so the result never exceeds 0.5; a zero-length wall gives 0.5.
    /// </summary>
    public static float ComputeStepFraction(float wallLength, float stepDistance)
    {
        if (stepDistance <= 0) throw new InvalidDataException("stepDistance must be > 0");
        if (wallLength < 0) throw new InvalidDataException("wallLength must be >= 0");
        var parts = (float)Math.Ceiling(wallLength / stepDistance);
        if (parts < 2) parts = 2;
        return 1 / parts;
    }
}
