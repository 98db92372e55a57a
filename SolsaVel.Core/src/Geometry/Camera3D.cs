/*
 * Drives a perspective camera that looks straight down the Z axis at the centre of the viewed
 * bounds with Y up. Panning and zooming change only X and Y by multiplying into V, then call
 * Update. Rotation requests are ignored. LookAt rebuilds both P and V from scratch, discarding
 * earlier pans and zooms.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Utilities;
using static SolsaVel.Core.Utilities.VectorSwizzles;
using static SolsaVel.Core.Utilities.VectorUtilities;

namespace SolsaVel.Core.Geometry;

public class Camera3D : Camera
{
    /// <summary>
    /// Size passed to SetScreenDimensions, which CameraSurface uses to size its projection bounds.
    /// </summary>
    protected float ScreenSize { get; set; }

    public override Camera Clone()
    {
        return new Camera3D
        {
            V = V,
            P = P,
            VP = VP,
            ProjectedUnitLength = ProjectedUnitLength,
            CanvasBounds = CanvasBounds,
            PlaneBounds = PlaneBounds,
            WorldBounds = WorldBounds,
            ScaleFactor = ScaleFactor,
            ScreenSize = ScreenSize,
            Centroid = Centroid
        };
    }

    public override void SetScreenDimensions((float, float) screenDimensions, float size)
    {
        base.SetScreenDimensions(screenDimensions, size);
        ScreenSize = size;

        P = GetPerspectiveMatrix();
        Update();
    }


    protected override void CalculateMeterUnitProjectedLength()
    {
        // Fixed at 1 whatever the zoom, unlike the 2D camera.
        ProjectedUnitLength = 1f;
    }

    /// <summary>
    /// Same conversion as the 2D pan, but it writes V directly with zero Z movement instead of
    /// going through an Apply method.
    /// </summary>
    public override void MoveBy(Vector2 vector)
    {
        var vectorResult = vector.FlipY();

        vectorResult *= ScaleFactor;
        vectorResult /= 2; // unit view space is -1 to 1 so 2 wide

        V *= Matrix4x4.CreateTranslation(vectorResult.X, vectorResult.Y, 0);
        Update();
    }

    public override void RotateBy(Vector2 pivot, float radians)
    {
        // rotations aren't supported in surface mode.
    }

    public override void SetRotation(float radians) // per canvas not screen
    {
        // rotations aren't supported in surface mode.
    }

    /// <summary>
    /// Z scale stays 1 so depth is untouched. The pivot is re-centred on the canvas, and
    /// translating around it keeps that point fixed on screen.
    /// </summary>
    public override void ZoomBy(Vector2 pivot, float scale)
    {
        pivot.X -= CanvasBounds.Width / 2.0f;
        pivot.Y -= CanvasBounds.Height / 2.0f;

        var vectorResult = -pivot.FlipY();
   
        vectorResult *= ScaleFactor;
        vectorResult /= 2; // unit view space is -1 to 1 so 2 wide

        var inversePivot = Matrix4x4.CreateTranslation(vectorResult.X, vectorResult.Y,0);
        var zoom = Matrix4x4.CreateScale(scale, scale,1);
        var pivotB = Matrix4x4.CreateTranslation(-vectorResult.X, -vectorResult.Y,0);
        var view = inversePivot * zoom * pivotB;

        V *= view;
        Update();
    }


    /// <summary>
    /// Centroid must be assigned before GetViewMatrix, which places the eye above it.
    /// </summary>
    public override void LookAt(BoxF bounds)
    {
        base.LookAt(bounds);

        Centroid = bounds.Centroid;
        P = GetPerspectiveMatrix();
        V = GetViewMatrix();
        Update();
    }

    /// <summary>
    /// screenRotation is ignored because this camera has no rotation state.
    /// </summary>
    public override void Reset(BoxF bounds, float screenRotation)
    {
        LookAt(bounds);       
    }

    protected override Matrix4x4 GetViewMatrix()
    {
        float bounds = CalculateBoundsForProjection();
        // dist is the distance from an object's bottom side to the camera
        float dist = MathF.Abs(bounds / SIN_FOV);

        // The eye sits dist above the centroid on +Z.
        var viewMatrix = Matrix4x4.CreateLookAt(Centroid + Vector3.UnitZ * dist, Centroid, Vector3.UnitY);

        return viewMatrix;
    }

    private Vector3 Centroid { get; set; } = Vector3.Zero;
}
