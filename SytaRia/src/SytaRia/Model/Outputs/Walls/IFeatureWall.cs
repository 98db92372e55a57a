/*
 * A wall with an opening, giving the opening's two end points and the outlines of the opening and
 * of the mitre at each end.
 */
using System.Numerics;

namespace SytaRia.Model.Outputs.Walls;

public interface IFeatureWall
{
    Vector2 OpeningStartPoint { get; }
    Vector2 OpeningEndPoint { get; }
    
    List<Vector2> OpeningOutline { get; }
    List<Vector2> StartMitreOutline { get; }
    List<Vector2> EndMitreOutline { get; }
}
