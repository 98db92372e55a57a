/*
 * Holds a 4x4 model matrix that is changed by scaling, translation and rotation about a pivot
 * point, Centrum. Most operations append matrices to M, so each one applies after the existing
 * transform. A transposed copy is cached and dropped whenever M is assigned. The matrix can be
 * stored in a string-keyed bundle and read back.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using SolsaVel.Core.Extensions;

namespace SolsaVel.Core.Geometry
{
    public class Model
    {
        private Matrix4x4 _modelMatrix = Matrix4x4.Identity;
        /// <summary>
        /// Transpose cache; null means it must be recomputed on the next read of Mt.
        /// </summary>
        private Matrix4x4? _transposedMatrix = Matrix4x4.Transpose(Matrix4x4.Identity);

        public Matrix4x4 M
        {
            get => _modelMatrix;
            set
            {
                _modelMatrix = value;
                // Every assignment to M, including the compound assignments below, clears the
                // cache.
                _transposedMatrix = null;
            }
        }

        /// <summary>
        /// The transpose is computed once after each change of M and then reused.
        /// </summary>
        public Matrix4x4 Mt => _transposedMatrix ?? (_transposedMatrix = Matrix4x4.Transpose(M)).Value;
        public float CurrentScale { get; private set; } = 1.0f;
        /// <summary>
        /// Changing Centrum does not alter M. It only affects the pivot of later operations.
        /// </summary>
        public Vector3 Centrum = Vector3.Zero;

        /// <summary>
        /// TransformNormal ignores translation, so this is the Z axis under M's rotation and scale,
        /// normalised.
        /// </summary>
        public Vector3 Up => Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, M));

        public void Reset(Vector3 centrum, Matrix4x4? model = null)
        {
            // Centrum is set before the matrix is rebuilt because GetOriginalModelMatrix pivots
            // about it.
            Centrum = centrum;
            CurrentScale = 1.0f;

            M = GetOriginalModelMatrix(model);
        }

        public void Scale(float scale)
        {
            // NaN or infinite factors are ignored and leave both CurrentScale and M untouched.
            if (float.IsNaN(scale) || float.IsInfinity(scale))
            {
                return;
            }

            // Factors accumulate, so scaling by 2 and then by 0.5 gives 1.
            CurrentScale *= scale;

            // With Centrum (1,0,0) and scale 2, the point (2,0,0) moves to (1,0,0), then to
            // (2,0,0), then back to (3,0,0).
            M *= Matrix4x4.CreateTranslation(-Centrum);
            M *= Matrix4x4.CreateScale(scale, scale, scale);
            M *= Matrix4x4.CreateTranslation(Centrum);
        }

        public void Translate(Vector3 vector)
        {
            M *= Matrix4x4.CreateTranslation(vector);
        }

        /// <summary>
        /// Replaces the whole matrix, dropping earlier scale and translation. CurrentScale keeps
        /// its value.
        /// </summary>
        public void SetRotation(Quaternion rotation)
        {
            var modelMatrix = Matrix4x4.Identity;
            modelMatrix *= Matrix4x4.CreateTranslation(-Centrum);
            modelMatrix *= Matrix4x4.CreateFromQuaternion(rotation);
            modelMatrix *= Matrix4x4.CreateTranslation(Centrum);

            M = modelMatrix;
        }

        public void SetRotationAndScale(Quaternion rotation, Vector3 scale)
        {
            var modelMatrix = Matrix4x4.Identity;
            modelMatrix *= Matrix4x4.CreateTranslation(-Centrum);
            modelMatrix *= Matrix4x4.CreateFromQuaternion(rotation);
            modelMatrix *= Matrix4x4.CreateScale(scale);
            modelMatrix *= Matrix4x4.CreateTranslation(Centrum);

            M = modelMatrix;
        }

        /// <summary>
        /// Angles are in radians. The orbit turns about Y, or about M's current Z axis when
        /// simulateFree3D is set. The elevation then turns about X, both pivoting on Centrum.
        /// </summary>
        public void Rotate(float orbit, float elevation, bool simulateFree3D)
        {
            Vector3 upAxis = Vector3.UnitX;
            Vector3 zAxis = Vector3.UnitY;
            if (simulateFree3D)
            {
                zAxis = Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, M));
            }

            M *= Matrix4x4.CreateTranslation(-Centrum);
            M *= Matrix4x4.CreateFromAxisAngle(zAxis, orbit);
            M *= Matrix4x4.CreateFromAxisAngle(upAxis, elevation);
            M *= Matrix4x4.CreateTranslation(Centrum);
        }

        public void Rotate(float zAngle)
        {
            Vector3 zAxis = Vector3.UnitZ;

            M *= Matrix4x4.CreateTranslation(-Centrum);
            // The angle is negated, so a positive zAngle turns opposite to CreateFromAxisAngle's
            // positive direction.
            M *= Matrix4x4.CreateFromAxisAngle(zAxis, -zAngle);
            M *= Matrix4x4.CreateTranslation(Centrum);
        }

        public void Overwrite(Matrix4x4 model)
        {
            M = model;
        }

        /// <summary>
        /// Wraps the saved rotation, or the default one, between moves to and from Centrum.
        /// </summary>
        private Matrix4x4 GetOriginalModelMatrix(Matrix4x4? savedState = null)
        {
            var modelMatrix = Matrix4x4.Identity;

            modelMatrix *= Matrix4x4.CreateTranslation(-Centrum);
            modelMatrix *= savedState ?? GetDefault3DRotation();
            modelMatrix *= Matrix4x4.CreateTranslation(Centrum);

            return modelMatrix;
        }

        /// <summary>
        /// Only the rotation survives, and scale and translation are dropped. If decomposition
        /// fails, the default rotation is returned instead.
        /// </summary>
        public Matrix4x4 GetSaveState()
        {
            if (Matrix4x4.Decompose(M, out var scale, out var rotation, out var translation))
            {
                return Matrix4x4.CreateFromQuaternion(rotation);
            }
            return GetDefault3DRotation();
        }

        /// <summary>
        /// Stores the full M under the prefix key, replacing any earlier value. A null bundle is
        /// ignored.
        /// </summary>
        public void SaveToBundle(string prefix, IDictionary<string, object> bundle)
        {
            if (bundle == null)
            {
                return;
            }

            bundle.Update(prefix, M);
        }

        public void RestoreFromBundle(string prefix, IDictionary<string, object> bundle)
        {
            // M stays unchanged unless the key holds a boxed Matrix4x4.
            if (bundle != null && bundle.TryGetValue(prefix, out var outModel) && outModel is Matrix4x4 matrix)
            {
                Overwrite(matrix);
            }
        }


        public static Matrix4x4 GetDefault3DRotation()
        {
            // Turns about Z by the -20 degree value first, then about X by the -60 degree value.
            return Matrix4x4.CreateFromAxisAngle(Vector3.UnitZ, Math3D.DegreeToRadians(-20)) * Matrix4x4.CreateFromAxisAngle(Vector3.UnitX, Math3D.DegreeToRadians(-60));
        }

        /// <summary>
        /// Lets a Model be used wherever a Matrix4x4 is expected, yielding M.
        /// </summary>
        public static implicit operator Matrix4x4(Model model) => model.M;
    }
}
