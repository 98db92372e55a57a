/*
 * A wall that holds a stair opening. On top of the base wall data, it keeps the opening's two end
 * points and outline, plus a mitre outline at the start and at the end. The caller passes the
 * feature type instead of the class fixing it.
 */
using System.Collections.Generic;
using System.Numerics;

namespace SytaRia.Model.Outputs.Walls
{
    public class StairOpening : Wall, IFeatureWall
    {
        public Vector2 OpeningStartPoint { get; private set; }
        public Vector2 OpeningEndPoint { get; private set; }
        public List<Vector2> OpeningOutline { get; private set; }
        public List<Vector2> StartMitreOutline { get; private set; }
        public List<Vector2> EndMitreOutline { get; private set; }

        public StairOpening(int id, Vector2 startPoint, Vector2 endPoint, FeatureType featureType, WallType wallType,
            float thickness, List<Vector2> outline, Vector2 openingStartPoint, Vector2 openingEndPoint, List<Vector2> openingOutline,
            List<Vector2> startMitreOutline, List<Vector2> endMitreOutline) : base(id, startPoint, endPoint, featureType,
            wallType, thickness, outline)
        {
            // The list arguments are kept as the same objects, so anything that edits them later
            // edits this opening too.
            OpeningStartPoint = openingStartPoint;
            OpeningEndPoint = openingEndPoint;
            OpeningOutline = openingOutline;
            StartMitreOutline = startMitreOutline;
            EndMitreOutline = endMitreOutline;
        }
    }
}
