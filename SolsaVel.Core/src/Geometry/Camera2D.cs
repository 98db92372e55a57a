/*
 * Drives an orthographic 2D camera by keeping a view matrix V and a projection P. Pan, rotate and
 * zoom gestures are turned from canvas pixels into view-space matrices, multiplied into V through
 * Apply, and followed by Update. The orientation fields Target, LookDirection and Up only take
 * effect when LookAt rebuilds V from them through GetViewMatrix. Rotation is split into a base
 * ScreenRotation and a gesture-accumulated RotationDelta, so SetRotation can undo their sum.
 * CanvasScale stays 0 until SetScreenDimensions sets it, and both P and ProjectedUnitLength depend
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using SolsaVel.Core.Extensions;
using static SolsaVel.Core.Utilities.VectorSwizzles;
using static SolsaVel.Core.Utilities.VectorUtilities;
using SolsaVel.Core.Utilities;

namespace SolsaVel.Core.Geometry;

public class Camera2D : Camera
{
    // CanvasScale is a value that is used by the orthographic projection.

    public float ScreenRotation { get; set; } = 0;
    /// <summary>
    /// Net rotation added by RotateBy since the last SetRotation or Reset; RotateBy subtracts its
    /// angle here, matching the -radians it applies to V.
    /// </summary>
    public float RotationDelta { get; set; } = 0;
    /// <summary>
    /// Total rotation currently baked into V, which SetRotation reverses before applying a new
    /// angle.
    /// </summary>
    public float CurrentRotation => ScreenRotation + RotationDelta;
    private float CanvasScale { get; set; } = 0;
    
    /// <summary>
    /// Point the camera centres on; GetViewMatrix places the eye at a distance from it along the
    /// reverse of LookDirection.
    /// </summary>
    private Vector3 Target { get; set; }  = Vector3.Zero;
    private Vector3 LookDirection { get; set; } = Vector3.Zero;
    private Vector3 Up { get; set; } = Vector3.Zero;
    private Vector3 Left { get; set; } = Vector3.Zero;
    
    public Camera2D()
    {
        // With both vectors UnitZ the quaternion has a zero vector part, so Up and Left stay UnitY
        // and UnitX.
        SetOrientation(Vector3.Zero, Vector3.UnitZ); // look at origin from up high
    }

    /// <summary>
    /// Copies every matrix, bound and orientation value, including the private ones, so the clone
    /// renders the same view without calling LookAt.
    /// </summary>
    public override Camera Clone()
    {
        return new Camera2D
        {
            V = V,
            P = P,
            VP = VP,
            ProjectedUnitLength = ProjectedUnitLength,
            CanvasBounds = CanvasBounds,
            PlaneBounds = PlaneBounds,
            WorldBounds = WorldBounds,
            ScaleFactor = ScaleFactor,
            ScreenRotation = ScreenRotation,
            RotationDelta = RotationDelta,
            CanvasScale = CanvasScale,
            Target = Target,
            LookDirection = LookDirection,
            Up = Up,
            Left = Left
        };
    }

    /// <summary>
    /// Replaces only the translation row of V and keeps its rotation and scale; it writes V
    /// directly rather than going through Apply.
    /// </summary>
    public void SetTranslation(Vector3 translation)
    {
        var view = V;
        view.Translation = translation;
        V = view;
        Update();
    }
    /// <summary>
    /// Post-multiplies, so viewChange acts after the existing view in view space; every gesture
    /// method routes through here, which lets subclasses intercept them all.
    /// </summary>
    public virtual void Apply(Matrix4x4 viewChange)
    {
        V *= viewChange;
        Update();
    }

    /// <summary>
    /// Does not touch V; the new orientation is used at the next LookAt. direction points from the
    /// target toward the eye, hence LookDirection is its negation.
    /// </summary>
    public void SetOrientation(Vector3 target, Vector3 direction)
    {
        Target = target;
        LookDirection = -direction;
        var quat = Math3D.AngleBetweenVectors(Vector3.UnitZ, direction);
        Up = Vector3.Transform(Vector3.UnitY, quat);
        Left = Vector3.Transform(Vector3.UnitX, quat);
    }

    /// <summary>
    /// The delta is scaled by ScaleFactor and halved into view units; for example ScaleFactor 4
    /// turns a 1-unit delta into 2.
    /// </summary>
    public override void MoveBy(Vector2 vector)
    {
        var vectorResult = vector.FlipY();
        
        vectorResult *= ScaleFactor;
        vectorResult /= 2; // unit view space is -1 to 1 so 2 wide

        Apply(Matrix4x4.CreateTranslation(vectorResult.XYZ())); // unit view space.
    }

    /// <summary>
    /// Both rotations are about the view origin, giving a net turn of radians minus
    /// CurrentRotation. For example, ScreenRotation 0.5 with RotationDelta -0.2 gives a current
    /// 0.3, so SetRotation(1) turns V by a further 0.7.
    /// </summary>
    public override void SetRotation(float radians)
    {
        // Unapply previous rotation
        // Apply new rotation

        Apply(Matrix4x4.CreateRotationZ(-CurrentRotation) * Matrix4x4.CreateRotationZ(radians));

        // Do this after, it's used for calc.
        ScreenRotation = radians;
        RotationDelta = 0;
    }

    /// <summary>
    /// pivot is in canvas pixels and is re-centred on the canvas middle, then converted to view
    /// units. Translating by its negation, rotating and translating back keeps the pivot fixed on
    /// screen; on an 800x600 canvas, pivot (400,300) gives a plain rotation about the centre.
    /// </summary>
    public override void RotateBy(Vector2 pivot, float radians)
    {
        pivot.X -= CanvasBounds.Width / 2.0f;
        pivot.Y -= CanvasBounds.Height / 2.0f;

        var vectorResult = -pivot.FlipY();

        vectorResult *= ScaleFactor;
        vectorResult /= 2; // unit view space is -1 to 1 so 2 wide

        // inversePivot  X and Y incase its in screen space
        var inversePivot = Matrix4x4.CreateTranslation(vectorResult.XYZ());
        var rotation = Matrix4x4.CreateRotationZ(-radians);
        var pivotb = Matrix4x4.CreateTranslation(-vectorResult.XYZ());
        var view = inversePivot * rotation * pivotb;

        RotationDelta -= radians;

        // apply change to current V & save.
        Apply(view);
    }


    /// <summary>
    /// Uses the same pivot conversion as RotateBy with a uniform scale, including Z, so the pivot
    /// point stays put; scale above 1 enlarges the view.
    /// </summary>
    public override void ZoomBy(Vector2 pivot, float scale)
    {
        pivot.X -= CanvasBounds.Width / 2.0f;
        pivot.Y -= CanvasBounds.Height / 2.0f;

        var vectorResult = -pivot.FlipY();

        vectorResult *= ScaleFactor;
        vectorResult /= 2; // unit view space is -1 to 1 so 2 wide

        var inversePivot = Matrix4x4.CreateTranslation(vectorResult.XYZ());
        var zoom = Matrix4x4.CreateScale(scale, scale, scale);
        var pivotB = Matrix4x4.CreateTranslation(-vectorResult.XYZ());
        var view = inversePivot * zoom * pivotB;

        Apply(view);
    }

    /// <summary>
    /// Re-aims at the box centroid. PlaneBounds uses the rotation of the unrotated view, while V
    /// gets ScreenRotation multiplied on. Bounds are stored before CalculateScaleForBounds runs,
    /// and P is rebuilt from the current CanvasScale.
    /// </summary>
    public override void LookAt(BoxF bounds)
    {
        Target = bounds.Centroid;
        var viewMatrix = GetViewMatrix();
        var screenMatrix = GetViewMatrix() * Matrix4x4.CreateRotationZ(ScreenRotation);
        Matrix4x4.Decompose(viewMatrix, out _ , out var rotation, out var _);

        WorldBounds = bounds.Size;
        PlaneBounds = bounds.GetPlaneBounds(rotation);
        ScaleFactor = CalculateScaleForBounds();

        P = GetOrthographicMatrix(CanvasScale);
        V = screenMatrix;
                
        Update();
    }

    /// <summary>
    /// The eye sits at Target minus LookDirection times dist, so it is on the side of Target given
    /// by the direction passed to SetOrientation.
    /// </summary>
    protected override Matrix4x4 GetViewMatrix()
    {
        float bounds = CalculateBoundsForProjection();
        // dist is the distance from an object's bottom side to the camera
        float dist = MathF.Abs(bounds / SIN_FOV);

        var viewMatrix = Matrix4x4.CreateLookTo(
            Target - LookDirection * dist,
            LookDirection, Up);

        return viewMatrix;
    }

    /// <summary>
    /// Worked example: ScaleFactor 4 and CanvasScale 2 give 1/2 = 0.5, then 0.25. A V scale of 1.5
    /// in X makes it 0.375. If V cannot be decomposed, the zoom factor is left out.
    /// </summary>
    protected override void CalculateMeterUnitProjectedLength()
    {
         // ScaleFactor is a measurement of metres per ORTHO camera half view.  So when its smaller the units need to be less
        // on the screen so adjust inverse to scale.

        ProjectedUnitLength = 1.0f / (ScaleFactor / 2);

        ProjectedUnitLength /= CanvasScale ;

        if (!Matrix4x4.Decompose(V, out var scale, out _, out _)) return;

        ProjectedUnitLength *= scale.X;
    }
    
    /// <summary>
    /// This is the only place CanvasScale is set, so P built before the first call uses a scale of
    /// 0.
    /// </summary>
    public override void SetScreenDimensions((float, float) screenDimensions, float size)
    {
        base.SetScreenDimensions(screenDimensions, size);
        CanvasScale = size;
        P = GetOrthographicMatrix(CanvasScale);
        Update();
    }

    /// <summary>
    /// Clearing the delta and setting the base angle before LookAt means the rebuilt V carries
    /// exactly screenRotation.
    /// </summary>
    public override void Reset(BoxF bounds, float screenRotation)
    {
        RotationDelta = 0;
        ScreenRotation = screenRotation;       
        LookAt(bounds);
    }

    /// <summary>
    /// Compares only Target, LookDirection, Left and Up, each within a distance of 0.2; V, P, zoom
    /// and rotation angles are not compared.
    /// </summary>
    public bool ApproximatelyTheSameAs(Camera2D other)
    {
        var ot = other.Target;
        var ld = LookDirection;
        var ln = other.LookDirection;
        var diff = ln - ld;
        var left = Left;
        var nleft = other.Left;
        var ldiff = nleft - left;

        var up = Up;
        var nup = other.Up;
        var updiff = nup - up;

        var a = ot - Target;

        // these thresholds are approximations.
        return a.Length() < 0.2f && diff.Length() < 0.2f && ldiff.Length() < 0.2f && updiff.Length() < 0.2f;
    }

    /// <summary>
    /// Adds the two rotation values under prefix + ".S" and ".R" after the base state; a null state
    /// stores nothing here.
    /// </summary>
    public override void SaveToBundle(string prefix, IDictionary<string, object>? state)
    {
        base.SaveToBundle(prefix, state);
        state?.Update(prefix + ".S", ScreenRotation);
        state?.Update(prefix + ".R", RotationDelta);
    }

    /// <summary>
    /// Restores only when both keys are present and both hold boxed floats; otherwise neither
    /// rotation value changes.
    /// </summary>
    public override void RestoreFromBundle(string prefix, IDictionary<string, object>? state)
    {
        base.RestoreFromBundle(prefix, state);
        if (state != null 
                  && state.TryGetValue(prefix + ".S", out var screenRotationObj) && screenRotationObj is float screenRotation
                  && state.TryGetValue(prefix + ".R", out var rotationDeltaObj) && rotationDeltaObj is float rotation)
        {
            ScreenRotation = screenRotation;
            RotationDelta = rotation;
        }
    }
}
