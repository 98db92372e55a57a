/*
 * Builds quaternions from angles about the Y or Z axis, and rotations that turn one vector, or one
 * point's normal, onto another. Angle helpers convert degrees to radians and use the half-angle
 * form.
 */
using System;
using System.Numerics;
using SytaRia.Model.Core;

internal static class QuaternionExtensions {
  
  public static Quaternion Normalized(this Quaternion q) {
    return Quaternion.Normalize(q);
  }

  public static Quaternion FromZAxisRadians(this float f) {
    // The half-angle form is axis·sin(θ/2) with w = cos(θ/2), e.g. π/2 gives (0, 0, 0.7071,
    // 0.7071).
    return new Quaternion(0, 0, MathF.Sin(f / 2), MathF.Cos(f / 2));
  }

  public static Quaternion FromYAxisDegrees(this float f) {
    float r = AngleExtensions.ToRadians(f);
    return new Quaternion(0, MathF.Sin(r / 2), 0, MathF.Cos(r / 2));
  }

  public static Quaternion FromZAxisDegrees(this float f) {
    return FromZAxisRadians(AngleExtensions.ToRadians(f));
  }

  public static Quaternion RotationBetweenVectors(this Vector3 from, Vector3 to) {
    float d = Vector3.Dot(from, to);
    // mag is |from|·|to|, so d / mag is the cosine of the angle between the vectors.
    float mag = (float)Math.Sqrt(from.LengthSquared() * to.LengthSquared());

    // Angle between them is 180 deg
    if (NullableComparison.ApproximatelyEqual(d / mag, -1f, null)) {
      // For opposite vectors the cross product vanishes, so any axis perpendicular to from is
      // used, with w = 0 meaning a half turn.
      Vector3 axis = VectorExtensions2.Normalized3D(VectorExtensions2.PerpendicularVector(from));
      float w = 0;

      return new Quaternion(axis, w);
    }

    Vector3 a = Vector3.Cross(from, to);
    // Normalizing (cross, d + mag) yields the half-angle rotation, e.g. from (1,0,0) to (0,1,0): d
    // = 0, mag = 1, cross (0,0,1), giving (0, 0, 0.7071, 0.7071), a 90° turn about Z.
    float real = d + mag;

    return QuaternionExtensions.Normalized(new Quaternion(a, real));
  }

  public static Quaternion RotationBetweenNormals(this CorePoint from, CorePoint to) {
    // Normals are normalized and then reduced to 2D, so only their planar heading affects the
    // rotation.
    Vector2 fromValue = VectorExtensions2.ToPlanar2D(VectorExtensions2.Normalized3D(from.Normal));
    Vector2 toValue = VectorExtensions2.ToPlanar2D(VectorExtensions2.Normalized3D(to.Normal));

    return VectorExtensions2.RotationBetween(fromValue, toValue);
  }
  
  /// <summary>
  /// This is computed once at type initialization as a 90° rotation about Z.
  /// </summary>
  public static Quaternion QuarterTurnZ = 90f.FromZAxisDegrees();
}
