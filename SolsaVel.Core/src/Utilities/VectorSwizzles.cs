/*
 * Extension methods that assemble a new vector from chosen components of another. On a Vector3,
 * the two letters of the name give, in order, the source components for X and Y, so YX of (1, 2,
 * 3) is (2, 1).
 */
using System.Numerics;

namespace SolsaVel.Core.Utilities
{
    public static class VectorSwizzles
    {
        public static Vector2 XX(this Vector3 v)
        {
            return new Vector2(v.X, v.X);
        }

        public static Vector2 YX(this Vector3 v)
        {
            return new Vector2(v.Y, v.X);
        }

        public static Vector2 ZX(this Vector3 v)
        {
            return new Vector2(v.Z, v.X);
        }

        public static Vector2 XY(this Vector3 v)
        {
            return new Vector2(v.X, v.Y);
        }

        public static Vector2 YY(this Vector3 v)
        {
            return new Vector2(v.Y, v.Y);
        }

        public static Vector2 ZY(this Vector3 v)
        {
            return new Vector2(v.Z, v.Y);
        }

        public static Vector2 XZ(this Vector3 v)
        {
            return new Vector2(v.X, v.Z);
        }

        public static Vector2 YZ(this Vector3 v)
        {
            return new Vector2(v.Y, v.Z);
        }

        public static Vector2 ZZ(this Vector3 v)
        {
            return new Vector2(v.Z, v.Z);
        }

        /// <summary>
        /// Widens to 3D with Z set to 0, so (2, 3) becomes (2, 3, 0).
        /// </summary>
        public static Vector3 XYZ(this Vector2 v)
        {
            return new Vector3(v.X, v.Y, 0);
        }

        /// <summary>
        /// Keeps X, Y and Z and drops W.
        /// </summary>
        public static Vector3 XYZ(this Vector4 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }
    }
}
