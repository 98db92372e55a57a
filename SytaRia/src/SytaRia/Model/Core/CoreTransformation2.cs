/*
 * An immutable 2D transform made of an origin, a rotation quaternion and a translation, with a
 * text form that shows the rotation as yaw in degrees.
 */
using System.Numerics;

namespace SytaRia.Model.Core
{
    public readonly struct CoreTransformation2
    {
        public Vector2 Origin { get; private init; }
        public Quaternion Rotation { get; private init; }
        public Vector2 Translation { get; private init; }
        /// <summary>
        /// Origin is ignored here; the rotation and translation must equal identity and zero
        /// exactly, with no tolerance.
        /// </summary>
        public bool IsIdentity => Rotation == Quaternion.Identity && Translation == Vector2.Zero;

        public CoreTransformation2(Vector2 origin, Quaternion rotation, Vector2 translation)
        {
            Origin = origin;
            Rotation = rotation;
            Translation = translation;
        }

        /// <summary>
        /// default(CoreTransformation2) skips this constructor and leaves Rotation as an all-zero
        /// quaternion, so IsIdentity is false for it.
        /// </summary>
        public CoreTransformation2()
        {
            Origin = Vector2.Zero;
            Rotation = Quaternion.Identity;
            Translation = Vector2.Zero;
        }

        public override string ToString()
        {
            var o = Origin;
            var f = AngleExtensions.GetYawDegrees(Rotation);
            var t = Translation;
            return $"Origin: {o:0.00} Yaw rotation: {f:0.00} Translation: {t:0.00}";
        }
    }
}
