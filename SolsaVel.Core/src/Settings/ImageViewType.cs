/*
 * The views an image can show, from plan and 3D to angle, distance, arc and circle views.
 */
namespace SolsaVel.Core.Settings
{
    public enum ImageViewType
    {
        None,
        Plan,
        BestFit,
        _3D,
        Contour,
        Surface,
        AngleSurfaces,
        AngleLines,
        DistanceGradient,
        DistancePlan,
        DistanceSide,
        Arc,
        Circle
    }
}
