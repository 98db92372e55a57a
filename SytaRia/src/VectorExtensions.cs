using System.Numerics;

internal static class VectorExtensions
{
    public static readonly Vector3 UpVector = Vector3.UnitZ;

    // Half turn about the Y axis.
    public static readonly Quaternion FlipAroundY = new(0, 1, 0, 0);

    /// <summary>
    /// Signed angle in radians from a to b in the XY plane, within (-π, π].
    /// </summary>
    public static float AngleBetweenXY(Vector3 a, Vector3 b) => MathF.Atan2(a.X * b.Y - a.Y * b.X, a.X * b.X + a.Y * b.Y);

    public static Vector2 ToVector2Rotated(Vector3 a, Quaternion rotation) => Vector3.Transform(a, rotation).ToVector2();

    /// <summary>
    /// The plane through three points: its unit normal and the rotation that turns it onto +Z.
    /// </summary>
    public static (Vector3, Quaternion) PlaneFromPoints(Vector3 a, Vector3 b, Vector3 c)
    {
        var normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
        return (normal, QuaternionExtensions.RotationBetweenVectors(normal, UpVector));
    }
}
