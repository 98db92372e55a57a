/*
 * Holds small math helpers for the mesh view: converting degrees to radians, copying a Matrix4x4
 * into another matrix or a 16-float array, and building a look-at view matrix. The array copy and
 * the look-at layout both use row order, M11, M12 through M44.
 */
using System;
using System.Numerics;

namespace SolsaVel.Core.SurfaceMesh.Utils
{
    public static class Math3DUtils
    {
        /// <summary>
        /// For example, -60 degrees gives about -1.0472 radians.
        /// </summary>
        public static float DegreeToRadians(float degree) => (float)(degree * (System.Math.PI / 180.0));

        /// <summary>
        /// Writes all sixteen fields into the caller's variable through ref.
        /// </summary>
        public static void CopyInto(
                        this Matrix4x4 matrix,
                        ref Matrix4x4 target)
        {
            target.M11 = matrix.M11;
            target.M12 = matrix.M12;
            target.M13 = matrix.M13;
            target.M14 = matrix.M14;

            target.M21 = matrix.M21;
            target.M22 = matrix.M22;
            target.M23 = matrix.M23;
            target.M24 = matrix.M24;

            target.M31 = matrix.M31;
            target.M32 = matrix.M32;
            target.M33 = matrix.M33;
            target.M34 = matrix.M34;

            target.M41 = matrix.M41;
            target.M42 = matrix.M42;
            target.M43 = matrix.M43;
            target.M44 = matrix.M44;

        }

        /// <summary>
        /// Fills the array row by row, so array[4] holds M21 and array[12] to array[14] hold M41 to
        /// M43, the translation row that CreateLookAt writes. Any length other than 16 throws
        /// before anything is written.
        /// </summary>
        public static void CopyInto(
                        this Matrix4x4 matrix,
                        ref float[] array)
        {
            if (array.Length != 16) throw new ArgumentException($"Matrix4x4 Marshall needs a destination array of size 16, found {array.Length}");
            int i = 0;

            array[i++] = matrix.M11;
            array[i++] = matrix.M12;
            array[i++] = matrix.M13;
            array[i++] = matrix.M14;

            array[i++] = matrix.M21;
            array[i++] = matrix.M22;
            array[i++] = matrix.M23;
            array[i++] = matrix.M24;

            array[i++] = matrix.M31;
            array[i++] = matrix.M32;
            array[i++] = matrix.M33;
            array[i++] = matrix.M34;

            array[i++] = matrix.M41;
            array[i++] = matrix.M42;
            array[i++] = matrix.M43;
            array[i++] = matrix.M44;
        }

        /// <summary>
        /// Wraps the ref overload so callers can pass plain values.
        /// </summary>
        public static Matrix4x4 CreateLookAt(
                        Vector3 position,
                        Vector3 target,
                        Vector3 upVector)
        {
            CreateLookAt(ref position, ref target, ref upVector, out Matrix4x4 result);
            return result;
        }

        /// <summary>
        /// Builds a right-handed view matrix. zaxis points from the target back to the camera,
        /// xaxis = up × zaxis and yaxis = zaxis × xaxis, and the axes are stored as columns, with
        /// the last row moving the camera to the origin. For position (0, 0, d), a target at the
        /// origin and up = Y, the axes come out as X, Y and Z, and M43 = -d. If up is parallel to
        /// position - target, or position equals target, normalizing a zero vector yields NaN
        /// components.
        /// </summary>
        public static void CreateLookAt(
                        ref Vector3 position,
                        ref Vector3 target,
                        ref Vector3 upVector,
                        out Matrix4x4 result)
        {
            var zaxis = Vector3.Normalize(position - target);
            var xaxis = Vector3.Normalize(Vector3.Cross(upVector, zaxis));
            var yaxis = Vector3.Cross(zaxis, xaxis);

            result = Matrix4x4.Identity;

            result.M11 = xaxis.X;
            result.M12 = yaxis.X;
            result.M13 = zaxis.X;
            result.M14 = 0;

            result.M21 = xaxis.Y;
            result.M22 = yaxis.Y;
            result.M23 = zaxis.Y;
            result.M24 = 0;

            result.M31 = xaxis.Z;
            result.M32 = yaxis.Z;
            result.M33 = zaxis.Z;
            result.M34 = 0;

            result.M41 = -Vector3.Dot(xaxis, position);
            result.M42 = -Vector3.Dot(yaxis, position);
            result.M43 = -Vector3.Dot(zaxis, position);
            result.M44 = 1;
        }
    }
}
