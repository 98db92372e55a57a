/*
 * Abstract camera state for concrete cameras: a view matrix V, a projection P, their product VP,
 * and the world and plane bounds used to size projections. Subclasses assign V and P and call
 * Update. Update recomputes VP and drops the cached transposes and inverse so their getters
 * rebuild them on next read, then runs the subclass's projected-length hook. Bounds set by LookAt
 * or Overwrite feed ScaleFactor for orthographic sizing. SaveToBundle and RestoreFromBundle keep
 * V, P and both bounds in a dictionary under a key prefix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;

using SkiaSharp;
using MvvmCross;

using SolsaVel.Core.Extensions;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.Geometry
{
	public abstract class Camera
	{
		#region Constants

		/// <summary>
		/// Instance field built from the const FOV, so declaration order does not matter; it holds
		/// sin(π/8), about 0.383.
		/// </summary>
		protected readonly float SIN_FOV = MathF.Sin(FOV / 2);
		protected const float FOV = MathF.PI / 4f;  // PI/4 == 45°

		#endregion

		#region Properties

		public float ProjectedUnitLength { get; protected set; } = 1f;
		public float Padding => 0.83f;
		public SizeF CanvasBounds { get; protected set; }
		public Vector2 PlaneBounds { get; protected set; }
		public Vector3 WorldBounds { get; protected set; }
		public float ScaleFactor { get; protected set; }
		public Matrix4x4 V { get; protected set; }
		public Matrix4x4 P { get; protected set; }
		public Matrix4x4 VP { get; protected set; }
		public Matrix4x4 Vt
		{
			get
			{
				// Computed once per Update; ResetLazyLoading sets the cache to null, which forces
				// recomputation here.
				_transposeV = _transposeV ?? Matrix4x4.Transpose(V);
				return _transposeV.Value;
			}
		}
		public Matrix4x4 Pt
		{
			get
			{
				_transposeP = _transposeP ?? Matrix4x4.Transpose(P);
				return _transposeP.Value;
			}
		}
		public Matrix4x4 VPt
		{
			get
			{
				_transposeVP = _transposeVP ?? Matrix4x4.Transpose(VP);
				return _transposeVP.Value;
			}
		}
		public Matrix4x4 Inverted
		{
			get
			{
				_inverted = _inverted ?? VP.Invert();
				return _inverted.Value;
			}
		}
		public Vector3? Translation => V.Translation;

		#endregion

		#region Privates

		Matrix4x4? _transposeV = Matrix4x4.Transpose(Matrix4x4.Identity);
		Matrix4x4? _transposeP = Matrix4x4.Transpose(Matrix4x4.Identity);
		Matrix4x4? _transposeVP = Matrix4x4.Transpose(Matrix4x4.Identity);
		Matrix4x4? _inverted = Matrix4x4.Identity.Invert();

		#endregion

		#region Helpers

		protected void Update()
		{
			// System.Numerics uses row vectors, so V * P applies the view transform before the
			// projection.
			VP = V * P;
			ResetLazyLoading();
			CalculateMeterUnitProjectedLength();
		}

		private void ResetLazyLoading()
		{
			_transposeV = null;
			_transposeP = null;
			_transposeVP = null;
			_inverted = null;
		}

		protected abstract void CalculateMeterUnitProjectedLength();

		protected float CalculateScaleForBounds()
		{
			// Returns 0 until both the canvas size and the plane bounds are known;
			// GetOrthographicMatrix treats 0 as no usable scale.
			if (CanvasBounds.IsEmpty || PlaneBounds == Vector2.Zero)
				return 0f;

			var maxDimension = (PlaneBounds.Max() * 2);

			// For example, a PlaneBounds.Max() of 3 and a CanvasBounds.Min() of 800 give 6 / (800
			// × 0.83) ≈ 0.009.
			return maxDimension / (CanvasBounds.Min() * Padding);
		}

		public virtual void SetScreenDimensions((float, float) screenDimensions, float size)
		{
			CanvasBounds = new SizeF(screenDimensions.Item1, screenDimensions.Item2);
			ScaleFactor = CalculateScaleForBounds();
		}

		public virtual void LookAt(BoxF bounds)
		{
			// get current rotation from camera orientation
			Matrix4x4.Decompose(GetViewMatrix(), out _, out Quaternion current, out _);

			WorldBounds = bounds.Size;
			PlaneBounds = bounds.GetPlaneBounds(current);

			ScaleFactor = CalculateScaleForBounds();
		}

		public abstract Camera Clone();
		public abstract void MoveBy(Vector2 vector);
		public abstract void RotateBy(Vector2 pivot, float radians);
		public abstract void SetRotation(float radians);
		public abstract void ZoomBy(Vector2 pivot, float scale);
		public abstract void Reset(BoxF bounds, float screenRotation);
		public void Overwrite(Matrix4x4 v, Matrix4x4 p)
		{
			V = v;
			P = p;
			Update();
		}
		public void Overwrite(Matrix4x4 v, Matrix4x4 p, Vector3 size, Vector2 planeBounds)
		{
			// Bounds and ScaleFactor are set before Update so that its recalculation sees the new
			// values.
			WorldBounds = size;
			PlaneBounds = planeBounds;
			ScaleFactor = CalculateScaleForBounds();

			V = v;
			P = p;
			Update();
		}

		protected abstract Matrix4x4 GetViewMatrix();

		public Matrix4x4 GetOrthographicMatrix(float scale)
		{
			if (ScaleFactor == 0 || scale == 0)
				return Matrix4x4.Identity;

			return Matrix4x4.CreateOrthographic(ScaleFactor * scale, ScaleFactor * scale, 0.1f, 100f);
		}

		public Matrix4x4 GetPerspectiveMatrix()
		{
			var aspect = CalculateAspectRatio();
			var cameraToBoxOffset = CalculateBoundsForProjection();
			// The box offset acts as a radius, and dividing by sin(FOV/2) gives the distance at
			// which it fills the field of view. The far plane is 100 or twice that distance,
			// whichever is larger.
			var extent = MathF.Abs(cameraToBoxOffset / SIN_FOV);

			if (!float.IsRealNumber(extent)) extent = 100f;

			return Matrix4x4.CreatePerspectiveFieldOfView(FOV, aspect, 0.1f, Math.Max(100f, extent * 2));
		}

		protected virtual float CalculateAspectRatio()
			=> 1.0f;

		protected virtual float CalculateBoundsForProjection()
		{
			var max = WorldBounds.Max() * 1.1f;

			// Equals max·√2·0.75 ≈ 1.06·max; a WorldBounds.Max() of 10 gives max 11 and a result
			// of about 11.67.
			return MathF.Sqrt(max * max + max * max) * 0.75f;
		}

		public virtual void SaveToBundle(string prefix, IDictionary<string, object> state)
		{
			state?.Update($"{prefix}.V", V);
			state?.Update($"{prefix}.P", P);
			state?.Update($"{prefix}.W", WorldBounds);
			state?.Update($"{prefix}.B", PlaneBounds);
		}

		public virtual void RestoreFromBundle(string prefix, IDictionary<string, object> state)
		{
			// State is applied only if all four keys exist with the expected types; otherwise the
			// camera is left unchanged.
			if (state != null
					&& state.TryGetValue(prefix + ".V", out var v) && v is Matrix4x4
					&& state.TryGetValue(prefix + ".P", out var p) && p is Matrix4x4
				  && state.TryGetValue(prefix + ".W", out var size) && size is Vector3
					&& state.TryGetValue(prefix + ".B", out var planeBounds) && planeBounds is Vector2
			)
			{
				Overwrite((Matrix4x4)v, (Matrix4x4)p, (Vector3)size, (Vector2)planeBounds);
			}
		}

		#endregion

		#region Operators

		public static implicit operator Matrix4x4(Camera cam) => cam.VP;
		public static implicit operator SKMatrix(Camera cam) => cam.VP.ToSKMatrix();

		#endregion
	}
}
