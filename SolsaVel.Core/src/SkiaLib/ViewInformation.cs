using System.Numerics;
using BravaFen;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// The saved view of a drawing: the 2D rotation for plan and best-fit views and the 3D model
    /// rotation.
    /// </summary>
    public class ViewInformation
    {
        public float RotationPlanView { get; set; }
        public float RotationBestFit { get; set; }
        public Matrix4x4? Model3D { get; set; }

        public static ViewInformation CreateWithAngle(float radians) => new() { RotationPlanView = radians, RotationBestFit = radians };

        public float GetDefaultRotation(ProjectionModeEnum? projection = null) =>
            projection == ProjectionModeEnum.BestFitPlane ? RotationBestFit : RotationPlanView;
    }
}
