/*
 * A surface camera whose eye always sits on the Z axis above the origin. The distance comes from
 * ScreenSize * 0.75 divided by SIN_FOV, and the aspect ratio from the canvas width over height.
 * Panning ignores ScaleFactor. SetScreenDimensions rebuilds both V and P, so earlier pans and
 * zooms are lost when the screen size changes.
 */
using System;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Utilities;
using static SolsaVel.Core.Utilities.VectorSwizzles;
using static SolsaVel.Core.Utilities.VectorUtilities;

namespace SolsaVel.Core.Geometry;

public class CameraSurface : Camera3D
{
    protected override float CalculateBoundsForProjection() => ScreenSize * 0.75f;
    protected override float CalculateAspectRatio() => CanvasBounds.Width / CanvasBounds.Height;

    public override void MoveBy(Vector2 vector)
    {
        // Only halved, without ScaleFactor, so pan speed does not follow the zoom level.
        var vectorResult = VectorUtilities.FlipY(vector);

        vectorResult /= 2; // unit view space is -1 to 1 so 2 wide

        V *= Matrix4x4.CreateTranslation(vectorResult.X, vectorResult.Y, 0);
        Update();
    }

    protected override Matrix4x4 GetViewMatrix()
    {
        float bounds = CalculateBoundsForProjection();
        // dist is the distance from the custom bounds relative to the camera
        float dist = MathF.Abs(bounds / SIN_FOV);

        var viewMatrix = Matrix4x4.CreateLookAt(new Vector3(0, 0, dist), Vector3.Zero, Vector3.UnitY);

        return viewMatrix;
    }

    public override void SetScreenDimensions((float, float) screenDimensions, float size)
    {
        base.SetScreenDimensions(screenDimensions, size);
        ScreenSize = size;

        // V is rebuilt after ScreenSize is stored because GetViewMatrix derives its distance from
        // ScreenSize.
        V = GetViewMatrix();
        P = GetPerspectiveMatrix();
        Update();
    }
}
