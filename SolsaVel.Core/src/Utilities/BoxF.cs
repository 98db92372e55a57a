using System;
using System.Drawing;
using System.Numerics;

namespace SolsaVel.Core.Utilities
{
    /// <summary>
    /// An axis-aligned box: position (X, Y, Z) and extent (Width, Height, Depth).
    /// </summary>
    public readonly struct BoxF
    {
        public static readonly BoxF Empty = default;

        public BoxF(float x, float y, float z, float width, float height, float depth)
        {
            X = x; Y = y; Z = z; Width = width; Height = height; Depth = depth;
        }

        public BoxF(Vector3 position, Vector3 size) : this(position.X, position.Y, position.Z, size.X, size.Y, size.Z) { }

        public BoxF(RectangleF rect) : this(rect.X, rect.Y, 0, rect.Width, rect.Height, 0) { }

        public float X { get; }
        public float Y { get; }
        public float Z { get; }
        public float Width { get; }
        public float Height { get; }
        public float Depth { get; }

        public Vector3 Size => new(Width, Height, Depth);
        public Vector3 Centroid => new(X + Width / 2, Y + Height / 2, Z + Depth / 2);
        public bool IsEmpty => Width == 0 && Height == 0 && Depth == 0;

        /// <summary>
        /// The extent of the box seen through the rotation: twice the largest |x| and |y| of its
        /// corners about the centroid once rotated.
        /// </summary>
        public Vector2 GetPlaneBounds(Quaternion rotation)
        {
            var half = Size / 2;
            var bounds = Vector2.Zero;
            for (var i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -half.X : half.X, (i & 2) == 0 ? -half.Y : half.Y, (i & 4) == 0 ? -half.Z : half.Z);
                var rotated = Vector3.Transform(corner, rotation);
                bounds = Vector2.Max(bounds, new Vector2(Math.Abs(rotated.X), Math.Abs(rotated.Y)));
            }
            return bounds * 2;
        }
    }
}
