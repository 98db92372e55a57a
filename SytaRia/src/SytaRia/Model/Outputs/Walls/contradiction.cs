/*
 * A wall whose feature type is set to Contradiction at construction; every other value passes
 * straight to the base Wall.
 */
using System.Collections.Generic;
using System.Numerics;

namespace SytaRia.Model.Outputs.Walls
{
    public class Contradiction : Wall
    {
        public Contradiction(int id, Vector2 startPoint, Vector2 endPoint, WallType wallType, float thickness,
            List<Vector2> outline) : base(id, startPoint, endPoint, FeatureType.Contradiction, wallType, thickness, outline)
        {
        }
    }
}
