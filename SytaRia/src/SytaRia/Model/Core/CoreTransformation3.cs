/*
 * Immutable value holding an origin, a rotation and a translation, with an identity test and a
 * two-decimal text form.
 */
using System.Numerics;

namespace SytaRia.Model.Core
{
    public readonly struct CoreTransformation3
    {
        public Vector3 Origin { get; private init; }
        public Quaternion Rotation { get; private init; }
        public Vector3 Translation { get; private init; }

        /// <summary>
        /// Origin is not checked, and quaternions compare component by component, so a negated
        /// identity quaternion does not count.
        /// </summary>
        public bool IsIdentity => Rotation == Quaternion.Identity && Translation == Vector3.Zero;

        public CoreTransformation3(Vector3 origin, Quaternion rotation, Vector3 translation)
        {
            Origin = origin;
            Rotation = rotation;
            Translation = translation;
        }

        /// <summary>
        /// default(CoreTransformation3) skips this constructor and leaves an all-zero rotation.
        /// </summary>
        public CoreTransformation3()
        {
            Origin = Vector3.Zero;
            Rotation = Quaternion.Identity;
            Translation = Vector3.Zero;
        }

        public override string ToString()
        {
            return $"Origin: {Origin:0.00} Rotation: {Rotation:0.00} Translation: {Translation:0.00}";
        }
    }
}
