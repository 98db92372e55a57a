/*
 * Extension helpers that push points of several types through a matrix into 2D. Each applies a
 * perspective divide and negates Y. There are also helpers to choose between a point's raw and
 * projected coordinates, to invert a matrix without failing, and to read a camera's roll.
 */
using System.Numerics;
using CsvHelper.Configuration.Attributes;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Utilities;
using BravaFen;
using static SolsaVel.Core.SkiaLib.SkiaLibUtils;
using SkiaSharp;

namespace SolsaVel.Core.Geometry;

public static class Extensions
{
    public static Vector3 Position(this BravodexPoint point, SkiaCamera camera)
    {
        // Uses ProjXYZ only when the active camera is not a CameraTransition, a projection mode is
        // set, and that mode is not Free3D; otherwise it uses the raw XYZ.
        return camera.ActiveCamera is not CameraTransition && camera.Projection is not null && camera.Projection != ProjectionModeEnum.Free3D ? point.ProjXYZ.ToVector3() : point.XYZ.ToVector3();
    }

    public static Vector2 ToGroundProjVector2(this BravodexPoint point, Matrix4x4 mat)
    {
        // Drops Z to 0 to project the point's ground position; a null point gives Vector2.Zero.
        return point is null ? Vector2.Zero : ProjectVector(new Vector3((float)point.XYZ[0], (float)point.XYZ[1], 0.0f), mat);
    }

    public static Vector2 ToProjVector2(this BravodexPoint point, Matrix4x4 mat)
        => point is null ? Vector2.Zero : ProjectVector(point.ToVector3(), mat);

    public static Vector2 ToProjVector2(this Vector2 point, Matrix4x4 mat)
        => ProjectVector(new Vector3(point, 0), mat);

    public static Vector2 ToProjVector2(this Target target, Matrix4x4 mat)
        => target is null ? Vector2.Zero : ProjectVector(new Vector3((Vector2)target, 0), mat);    

    public static Vector2 ToProjVector2(this Vector3 point, Matrix4x4 mat)
        => ProjectVector(point, mat);

    public static Vector2 ToProjVector2(this SKPoint point, Matrix4x4 mat)
        => ProjectVector(new Vector3(point.X, point.Y, 0.0f), mat);

    private static Vector2 ProjectVector(Vector3 vector, Matrix4x4 mat)
    {
        // W = 1 keeps the matrix's translation; X and Y are then divided by the resulting W, and Y
        // is negated.
        var result = Vector4.Transform(new Vector4(vector, 1.0f), mat);
        // divide
        return new Vector2(result.X / result.W, -result.Y / result.W);
    }

    /// <summary>
    /// Treats point as a row vector with an implied W of 1, then divides all three components by
    /// the computed W.
    /// </summary>
    public static Vector3 MultiplyPoint(Vector3 point, Matrix4x4 mat)
    {
        Vector3 vector3;
        vector3.X = mat.M11 * point.X + mat.M21 * point.Y + mat.M31 * point.Z + mat.M41;
        vector3.Y = mat.M12 * point.X + mat.M22 * point.Y + mat.M32 * point.Z + mat.M42;
        vector3.Z = mat.M13 * point.X + mat.M23 * point.Y + mat.M33 * point.Z + mat.M43;
        var num = mat.M14 * point.X + mat.M24 * point.Y + mat.M34 * point.Z + mat.M44;
        var num2 = 1f / num;
        vector3.X *= num2;
        vector3.Y *= num2;
        vector3.Z *= num2;
        return vector3;
    }

    public static Matrix4x4 Invert(this Matrix4x4 matrix)
    {
        // A singular matrix comes back unchanged rather than throwing.
        return Matrix4x4.Invert(matrix, out var result) ? result : matrix;
    }

    public static float Roll(this Camera camera)
    {
        // Relies on Camera converting implicitly to Matrix4x4.
        Matrix4x4 mat = camera;
        return VectorUtilities.Roll(mat);
    }
}
