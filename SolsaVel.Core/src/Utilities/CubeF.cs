/*
 * Stores a box as an origin point and a size vector and exposes their components as X, Y, Z and
 * Width, Height, Depth. Only the constructors set them.
 */
using Plugin.BLE.Abstractions;
using System.Numerics;

namespace SolsaVel.Core.Utilities
{
    public struct CubeF
    {
        public Vector3 Origin { get; private set; }
        public Vector3 Size { get; private set; }

        public float X => Origin.X;
        public float Y => Origin.Y;
        public float Z => Origin.Z;

        public float Width => Size.X;
        public float Height => Size.Y;
        public float Depth => Size.Z;

        /// <summary>
        /// Forwards to the component constructor, so both overloads build the same value.
        /// </summary>
        public CubeF(Vector3 pos, Vector3 size) :this(pos.X, pos.Y, pos.Z, size.X, size.Y, size.Z) {}

        public CubeF(float x, float y, float z, float width, float height, float depth)
        {
            this.Origin = new Vector3(x, y, z);
            this.Size = new Vector3(width, height, depth);
        }
    }
}
