/*
 * Geometry helpers cover arithmetic on two-element float arrays, vector angles, perpendiculars and
 * rotations, Euler-style angles from quaternions and matrices, and turning a point outline into a
 * closed SkiaSharp path. All are static and stateless; angles are in radians except the
 * float-array AngleBetween, which gives degrees.
 */
using System;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.Geometry;

namespace SolsaVel.Core.Utilities
{
    public static class VectorUtilities
    {
        public static float Max(this Vector3 vector) => MathF.Max(MathF.Max(vector.X, vector.Y), vector.Z);
        public static float Max(this Vector2 vector) => MathF.Max(vector.X, vector.Y);

        public static SKPoint ToSKPoint(this float[] floatArray)
        {
            if (floatArray.Length != 2)
                throw new ArgumentException("Float array must be 2d", nameof(floatArray));

            return new SKPoint(floatArray[0], floatArray[1]);
        }

        /// <summary>
        /// These array helpers throw unless each array has exactly two elements, and they return a
        /// new array, leaving the inputs unchanged.
        /// </summary>
        public static float[] Add2dVector(this float[] vectorA, float[] vectorB)
        {
            if (vectorA.Length != 2 || vectorB.Length != 2)
                throw new ArgumentException("Both vectors must be 2d.");

            return new float[] { vectorA[0] + vectorB[0], vectorA[1] + vectorB[1] };
        }

        public static float[] Subtract2dVector(this float[] pointA, float[] pointB)
        {
            if (pointA.Length != 2 || pointB.Length != 2)
                throw new ArgumentException("Both vectors must be 2d.");

            return new float[] { pointA[0] - pointB[0], pointA[1] - pointB[1] };
        }

        public static float[] Scale2dVector(this float[] vector, float scaleFactor)
        {
            if (vector.Length != 2)
                throw new ArgumentException("Input vector must be 2d");

            return new float[] { vector[0] * scaleFactor, vector[1] * scaleFactor };
        }

        /// <summary>
        /// Euclidean distance; for (0, 0) and (3, 4) the squares sum to 25, giving 5.
        /// </summary>
        public static float GetDistance(this float[] pointA, float[] pointB)
        {
            if (pointA.Length != 2 || pointB.Length != 2)
                throw new ArgumentException("Both vectors must be 2d.");

            float xDistance = Math.Abs(pointA[0] - pointB[0]);
            float yDistance = Math.Abs(pointA[1] - pointB[1]);

            float xDistanceSquare = xDistance * xDistance;
            float yDistanceSquare = yDistance * yDistance;

            float distance = xDistanceSquare + yDistanceSquare;

            return MathF.Sqrt(distance);
        }

        /// <summary>
        /// Signed angle in degrees from vector1 to vector2, taken as Atan2 of the cross and dot
        /// products; (1, 0) to (0, 1) gives sin 1 and cos 0, so 90.
        /// </summary>
        public static float AngleBetween(this float[] vector1, float[] vector2)
        {
            float sin = vector1[0] * vector2[1] - vector2[0] * vector1[1];
            float cos = vector1[0] * vector2[0] + vector1[1] * vector2[1];

            return MathF.Atan2(sin, cos) * (180 / MathF.PI);
        }

        /// <summary>
        /// Unlike the array overload, this gives the direction in radians of the line from point v1
        /// to point v2, e.g. (0, 0) to (1, 1) gives π/4.
        /// </summary>
        public static float AngleBetween(this Vector2 v1, Vector2 v2)
            => MathF.Atan2(v2.Y - v1.Y, v2.X - v1.X);

        /// <summary>
        /// Difference of the two direction angles, not wrapped, so it can fall outside -π to π: an
        /// old angle of 3 and a new one of -3 give -6.
        /// </summary>
        public static float AngleBetweenPivots(Vector2 oldVector, Vector2 newVector)
        {
            float oldAngle = MathF.Atan2(oldVector.Y, oldVector.X);
            float newAngle = MathF.Atan2(newVector.Y, newVector.X);
            return newAngle - oldAngle;
        }

        public static SKPoint GetMidPoint(SKPoint point1, SKPoint point2)
        {
            SKPoint midpoint = new SKPoint((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2);
            return midpoint;
        }

        public static Vector2 MidPoint(this Vector2 point1, Vector2 point2)
            => point1 + (point2 - point1) / 2;

        /// <summary>
        /// Quarter turn to (Y, -X), e.g. (1, 0) becomes (0, -1).
        /// </summary>
        public static Vector2 Perpendicular(this Vector2 vector2)
            => new Vector2(vector2.Y, -vector2.X);

        /// <summary>
        /// Branching on the larger of |Z| and |X| keeps a nonzero input from giving zero: (0, 0, 1)
        /// gives (0, -1, 0), where the first form would give zero.
        /// </summary>
        public static Vector3 Perpendicular(this Vector3 vector3)
            => MathF.Abs(vector3.Z) < MathF.Abs(vector3.X) ? new Vector3(vector3.Y, -vector3.X, 0) : new Vector3(0, -vector3.Z, vector3.Y);

        public static Vector2 Normalize(this Vector2 vector2)
            => Vector2.Normalize(vector2);

        public static Vector2 Normal(this Vector2 vector2)
            => Normalize(Perpendicular(vector2));

        /// <summary>
        /// Standard 2D rotation by the given radians; (1, 0) rotated by π/2 gives about (0, 1).
        /// </summary>
        public static Vector2 Rotate(this Vector2 v, double radians)
        {
            var ca = (float)Math.Cos(radians);
            var sa = (float)Math.Sin(radians);
            return new Vector2(ca * v.X - sa * v.Y, sa * v.X + ca * v.Y);
        }

        public static Vector2 FlipY(this Vector2 v)
        {
            var vector2 = v;
            vector2.Y = -v.Y;

            return vector2;
        }

        public static Vector3 FlipY(this Vector3 v)
        {
            var vector3 = v;
            vector3.Y = -v.Y;

            return vector3;
        }

        /// <summary>
        /// Arccos of the dot product of the two 2D projections gives a value from 0 to π with no
        /// sign, and it is an angle only when both projections are unit length.
        /// </summary>
        public static float RotationX(Vector3 a, Vector3 b)
            => MathF.Acos(Vector2.Dot(a.YZ(), b.YZ()));
        public static float RotationY(Vector3 a, Vector3 b)
            => MathF.Acos(Vector2.Dot(a.XZ(), b.XZ()));
        public static float RotationZ(Vector3 a, Vector3 b)
            => MathF.Acos(Vector2.Dot(a.XY(), b.XY()));

        /// <summary>
        /// The Atan2-based angles fall in -π to π and the Asin-based pitch in -π/2 to π/2, all in
        /// radians.
        /// </summary>
        public static float Yaw(this Quaternion q)
            => MathF.Atan2(2.0f * q.X * q.W + 2.0f * q.Y * q.Z, 1.0f - 2.0f * (q.Z * q.Z + q.W * q.W));
        public static float Pitch(this Quaternion q)
            => MathF.Asin(2f * (q.X * q.Z - q.W * q.Y));

        public static float Roll(this Quaternion q)
            => MathF.Atan2((2f * q.X * q.Y + 2f * q.Z * q.W), (1f - 2f * (q.Y * q.Y + q.Z * q.Z)));

        public static float Yaw(this Matrix4x4 m)
            => MathF.Atan2(m.M13, m.M33);

        public static float Pitch(this Matrix4x4 m)
            => MathF.Asin(-m.M23);

        public static float Roll(this Matrix4x4 m)
            => MathF.Atan2(m.M21, m.M22);

        /// <summary>
        /// Reuses inflate, cleared by Reset, or makes a new path, projecting each point through
        /// camera when one is given. A null or empty outline returns before Reset, so a passed-in
        /// path keeps its old contents. Three points give a MoveTo, two LineTo calls and a Close,
        /// which makes a triangle.
        /// </summary>
        public static SKPath ToSkPath(this List<Vector2> outline, SkiaCamera camera = null, SKPath inflate = null)
        {
            SKPath path = inflate ?? new SKPath();

            if ((outline?.Any() ?? false) == false)
                return path;

            path.Reset();
            Vector2 first = (camera is null ? outline.FirstOrDefault() : outline.FirstOrDefault().ToProjVector2(camera));
            float x = first.X;
            float y = first.Y;

            path.MoveTo(x, y);

            foreach (Vector2 point in outline.Skip(1))
            {
                var p = camera is null ? point : point.ToProjVector2(camera);
                var x2 = p.X;
                var y2 = p.Y;

                path.LineTo(x2, y2);
            }

            path.Close();

            return path;
        }
    }
}
