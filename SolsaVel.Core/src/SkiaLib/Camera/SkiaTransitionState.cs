/*
 * Snapshots a camera's view and projection matrices plus a model matrix, and blends from one
 * snapshot toward another to animate transitions. On construction and on Freeze, the view and
 * model matrices are decomposed into scale, rotation and translation. This lets interpolation
 * slerp rotations and lerp positions and scales rather than blending raw matrices. Projection is
 * blended element-wise with an eased progress. The public InterpolateTo writes the blended
 * matrices into the camera and model and keeps a copy, and Freeze makes that last blended result
 * the new starting point.
 */
using System;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Camera;

using SolsaVel.Core.Geometry;

internal struct SkiaTransitionState
{
    private bool IsOrthographic { readonly get; set; }
    public Matrix4x4 M { readonly get; set; }
    public Matrix4x4 V { readonly get; set; }
    public Matrix4x4 P { readonly get; set; }
    private Vector3 ViewPos { readonly get; set; }
    private Quaternion ViewRot { readonly get; set; }
    private Vector3 ViewScale { readonly get; set; }
    private Vector3 ModelPos { readonly get; set; }
    private Quaternion ModelRot { readonly get; set; }
    private Vector3 ModelScale { readonly get; set; }
    /// <summary>
    /// These hold the last blended matrices from the public InterpolateTo and are zero matrices
    /// until it has run, so Freeze gives a usable state only after at least one InterpolateTo.
    /// </summary>
    private Matrix4x4 tM { readonly get; set; }
    private Matrix4x4 tV { readonly get; set; }
    private Matrix4x4 tP { readonly get; set; }

    public SkiaTransitionState(Camera cam, Matrix4x4 model)
    {
        // Only a Camera2D counts as orthographic, and this flag chooses the projection easing
        // curve.
        IsOrthographic = cam is Camera2D;
        M = Math3D.Clone(model);
        V = Math3D.Clone(cam.V);
        P = Math3D.Clone(cam.P);
        Build();
    }
    /// <summary>
    /// This must run whenever M or V changes, because interpolation reads the decomposed parts and
    /// not M or V themselves.
    /// </summary>
    private void Build()
    {
        Matrix4x4.Decompose(V, out var viewScale, out var viewRot, out var viewPos);
        ViewPos = viewPos;
        ViewRot = viewRot;
        ViewScale = viewScale;
        Matrix4x4.Decompose(M, out var modelScale, out var modelRot, out var modelPos);
        ModelPos = modelPos;
        ModelRot = modelRot;
        ModelScale = modelScale;
    }

    private Matrix4x4 InterpolateViewTo(SkiaTransitionState targetState, float progress)
    {
        var viewRot = Quaternion.Slerp(ViewRot, targetState.ViewRot, progress);
        var viewPos = Vector3.Lerp(ViewPos, targetState.ViewPos, progress);
        var viewScale = Vector3.Lerp(ViewScale, targetState.ViewScale, progress);

        return Math3D.CreateTRS(viewPos, viewRot, viewScale);
    }

    private Matrix4x4 InterpolateProjectionTo(SkiaTransitionState targetState, float progress)
    {
        return Matrix4x4.Lerp(P, targetState.P, progress);
    }

    private Matrix4x4 InterpolateModelTo(SkiaTransitionState targetState, float progress)
    {
        var modelRot = Quaternion.Slerp(ModelRot, targetState.ModelRot, progress);
        var modelPos = Vector3.Lerp(ModelPos, targetState.ModelPos, progress);
        var modelScale = Vector3.Lerp(ModelScale, targetState.ModelScale, progress);

        return Math3D.CreateTRS(modelPos, modelRot, modelScale);
    }

    private void InterpolateTo(
        SkiaTransitionState targetState,
        float progress,
        out Matrix4x4 viewMatrix,
        out Matrix4x4 projMatrix,
        out Matrix4x4 modelMatrix
    )
    {
        // Unless the source is perspective and the target orthographic, projection uses
        // progress^8, which changes late: at 0.5 it has moved about 0.4%. For perspective to
        // orthographic it uses 1-(1-progress)^8, which changes early: at 0.5 it has moved about
        // 99.6%.
        if (IsOrthographic == targetState.IsOrthographic || IsOrthographic)
            projMatrix = InterpolateProjectionTo(targetState, MathF.Pow(progress, 8));
        else
            projMatrix = InterpolateProjectionTo(targetState, 1 - MathF.Pow(1 - progress, 8));
        viewMatrix = InterpolateViewTo(targetState, progress);
        modelMatrix = InterpolateModelTo(targetState, progress);
    }

    /// <summary>
    /// The last blended matrices become the new start and are decomposed again; because this is a
    /// struct, only the variable Freeze is called on changes.
    /// </summary>
    public void Freeze()
    {
        M = Math3D.Clone(tM);
        V = Math3D.Clone(tV);
        P = Math3D.Clone(tP);
        Build();
    }

    /// <summary>
    /// Updates the state of the camera and model to be interpolated between current and target state.
    /// </summary>
    /// <param name="targetState">Target skia transition state.</param>
    /// <param name="progress">Interpolating progress (non-linear).</param>
    /// <param name="camera">Camera to be updated.</param>
    /// <param name="model">Model to be updated.</param>
    public void InterpolateTo(
        SkiaTransitionState targetState,
        float progress,
        Camera? camera,
        Model? model
    )
    {
        InterpolateTo(targetState, progress, out var view, out var proj, out var modelMatrix);
        // A null camera or model is skipped, but the blended matrices are still kept for Freeze.
        camera?.Overwrite(view, proj);
        model?.Overwrite(modelMatrix);

        tM = modelMatrix;
        tV = view;
        tP = proj;
    }
}
