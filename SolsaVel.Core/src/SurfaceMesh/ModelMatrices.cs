/*
 * Keeps a model, view and projection matrix and derives the combined matrices from them on demand.
 * Reset sets up a camera from the model's Size and Center. The Rotate, Scale and Translate calls
 * post-multiply onto ModelMatrix or ViewMatrix. Build must then be called to refresh the read-only
 * derived matrices, because none of the other methods update them. Matrices follow System.Numerics
 * row-vector order, so a later multiplication applies after the earlier ones.
 */
using SolsaVel.Core.SurfaceMesh.Utils;
using System;
using System.Numerics;

namespace SolsaVel.Core.SurfaceMesh
{
    public class ModelMatrices
    {
        public Matrix4x4 ModelMatrix { get; set; }
        public Matrix4x4 ViewMatrix { get; set; }
        public Matrix4x4 ProjMatrix { get; set; }

        public Matrix4x4 MVPMatrix { get; private set; }
        public Matrix4x4 MVPMatrix_Transposed { get; private set; }
        public Matrix4x4 ModelViewMatrix { get; private set; }
        public Matrix4x4 ModelViewMatrix_Transposed { get; private set; }
        public Matrix4x4 NormalMatrix { get; private set; }
        public Matrix4x4 NormalMatrix_Transposed { get; private set; }

        public float CurrentScale { get; private set; } = 1;

        /// <summary>
        /// Combines model then view, so in row-vector order the model applies first. The normal
        /// matrix is the inverse of the transposed model-view matrix, so NormalMatrix_Transposed
        /// equals the inverse of ModelViewMatrix. A transposed copy is kept alongside each matrix.
        /// </summary>
        public void Build()
        {
            Matrix4x4 mvMatrix = Matrix4x4.Identity;
            mvMatrix = mvMatrix * ModelMatrix;
            mvMatrix = mvMatrix * ViewMatrix;
            ModelViewMatrix = Matrix4x4.Identity * mvMatrix;
            ModelViewMatrix_Transposed = Matrix4x4.Transpose(ModelViewMatrix);
            Matrix4x4.Invert(ModelViewMatrix_Transposed, out Matrix4x4 normalMat);
            NormalMatrix = normalMat;
            NormalMatrix_Transposed = Matrix4x4.Transpose(NormalMatrix);
            MVPMatrix = ModelViewMatrix * ProjMatrix;
            MVPMatrix_Transposed = Matrix4x4.Transpose(MVPMatrix);
        }

        /// <summary>
        /// Places the camera so the model fits a 45° field of view. For Size 2, desSize is 1.5 and
        /// distance is 1.5 / sin(22.5°) ≈ 3.92, giving a near plane of 0.1 and a far plane of
        /// max(100, 7.84) = 100. CurrentScale returns to 1, and Build still has to be called
        /// afterwards.
        /// </summary>
        public void Reset((float, float) screenDimensions, IGLModelData model)
        {
            // The tuple is read as (width, height), so this is width over height.
            float ratio = screenDimensions.Item1 / screenDimensions.Item2;

            float fovAngle = (float)(Math.PI / 4);

            var desSize = model.Size * 0.75f;
            double distance = Math.Abs(desSize / Math.Sin(fovAngle / 2));

            CurrentScale = 1;

            ViewMatrix = GetOriginalViewMatrix(distance);
            ProjMatrix = Matrix4x4.CreatePerspectiveFieldOfView(fovAngle, ratio, 0.1f, Math.Max(100, (float)(distance * 2)));
            ModelMatrix = GetOriginalModelMatrix(model);
        }

        /// <summary>
        /// Angles are in radians. In free mode the orbit axis is the model's own Z axis as
        /// ModelMatrix currently orients it (TransformNormal ignores translation), and orbit is
        /// applied before the elevation about world X. Otherwise elevation about world X comes
        /// first and orbit turns about world Y. Swapping the order changes the resulting
        /// orientation, because rotations do not commute.
        /// </summary>
        public void Rotate(float orbit, float elevation, bool simulateFree3D)
        {
            Vector3 X_Axe = Vector3.UnitX;
            Vector3 Y_Axe = Vector3.UnitY;

            if (simulateFree3D)
            {
                Y_Axe = Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, ModelMatrix));
                
                ModelMatrix *= Matrix4x4.CreateFromAxisAngle(Y_Axe, orbit);
                ModelMatrix *= Matrix4x4.CreateFromAxisAngle(X_Axe, elevation);
            }
            else
            {
                ModelMatrix *= Matrix4x4.CreateFromAxisAngle(X_Axe, elevation);
                ModelMatrix *= Matrix4x4.CreateFromAxisAngle(Y_Axe, orbit);
            }                     
        }
        
        /// <summary>
        /// Turns about world Z by the negated angle, so a positive zAngle rotates opposite to
        /// CreateFromAxisAngle's positive sense.
        /// </summary>
        public void Rotate(float zAngle)
        {
            Vector3 axis = Vector3.UnitZ;

            ModelMatrix *= Matrix4x4.CreateFromAxisAngle(axis, -zAngle);
        }

        /// <summary>
        /// Skips NaN and infinite factors so they never reach ModelMatrix or CurrentScale.
        /// CurrentScale keeps the running product; scaling by 2 then 0.5 brings it back to 1. Zero
        /// is not filtered.
        /// </summary>
        public void Scale(float scale)
        {
            if (!float.IsNaN(scale) && !float.IsInfinity(scale))
            {
                CurrentScale *= scale;
                ModelMatrix *= Matrix4x4.CreateScale(scale, scale, scale);
            }
        }

        /// <summary>
        /// Post-multiplied, so the offset applies after the model's rotation and scale, in world
        /// units rather than model units.
        /// </summary>
        public void Translate(Vector3 vector)
        {
            ModelMatrix *= Matrix4x4.CreateTranslation(vector);
        }

        /// <summary>
        /// Shifts the result in camera space, moving the scene relative to the camera without
        /// touching ModelMatrix.
        /// </summary>
        public void TranslateView(Vector3 vector)
        {
            ViewMatrix *= Matrix4x4.CreateTranslation(vector);
        }

        /// <summary>
        /// Moves the model's Center to the origin, then tilts the model by -20° about Z and -60°
        /// about X. The axis derived from UnitZ is still UnitZ, because TransformNormal drops the
        /// translation, which is the only transform applied so far.
        /// </summary>
        private Matrix4x4 GetOriginalModelMatrix(IGLModelData world)
        {
            var matrix = Matrix4x4.Identity;
            matrix *= Matrix4x4.CreateTranslation(-world.Center);

            var Y_Axe = Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, matrix));

            matrix *= Matrix4x4.CreateFromAxisAngle(Y_Axe, Math3DUtils.DegreeToRadians(-20));
            matrix *= Matrix4x4.CreateFromAxisAngle(Vector3.UnitX, Math3DUtils.DegreeToRadians(-60));
            return matrix;
        }

        /// <summary>
        /// The camera sits on +Z at the given distance, looking at the origin with Y up.
        /// </summary>
        private Matrix4x4 GetOriginalViewMatrix(double distance) => Math3DUtils.CreateLookAt(new Vector3(0, 0, (float)distance), new Vector3(0, 0, 0), Vector3.UnitY);
    }
}
