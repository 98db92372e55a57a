/*
 * A wall that carries a door opening. Besides the base wall's line, types, thickness and outline,
 * it stores the opening's start and end points, the opening outline, and a mitre outline for each
 * end. The feature type comes from the caller rather than being fixed.
 */
using System.Collections.Generic;
using System.Numerics;
using SytaRia.Model.Core;

namespace SytaRia.Model.Outputs.Walls
{
    public class Door : Wall, IFeatureWall
    {
        public Vector2 OpeningStartPoint { get; private set; }
        public Vector2 OpeningEndPoint { get; private set; }
        public List<Vector2> OpeningOutline { get; private set; }
        public List<Vector2> StartMitreOutline { get; private set; }
        public List<Vector2> EndMitreOutline { get; private set; }

        public Door(int id, Vector2 startPoint, Vector2 endPoint, FeatureType featureType, WallType wallType,
            float thickness, List<Vector2> outline, Vector2 openingStartPoint, Vector2 openingEndPoint, List<Vector2> openingOutline,
            List<Vector2> startMitreOutline, List<Vector2> endMitreOutline) : base(id, startPoint, endPoint, featureType,
            wallType, thickness, outline)
        {
            // The lists are stored by reference, not copied, so later changes the caller makes to
            // them show here.
            OpeningStartPoint = openingStartPoint;
            OpeningEndPoint = openingEndPoint;
            OpeningOutline = openingOutline;
            StartMitreOutline = startMitreOutline;
            EndMitreOutline = endMitreOutline;
        }
    }
}
