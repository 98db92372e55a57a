/*
 * Keeps one camera and model per projection mode for a Skia canvas and exposes the one for the
 * current mode as the active camera and model. Changing projection either switches at once or,
 * when an animator was resolved, interpolates into a separate transition camera and model that
 * stay active until the animation completes. While a transition runs, pan, pinch, rotate, zoom and
 * Reset are ignored. OnDataSet orients the plan, background-edit and best-fit cameras from the
 * data, Reset fits all of them to bounds, and SetCanvasSize supplies the canvas scale that
 * ScreenBounds and drag-to-angle conversion divide by. Models and the plan, fit and 3D cameras
 * round-trip through a dictionary keyed by field name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Logging;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.Utilities;
using MvvmCross;
using MvvmCross.Base;
using BravaFen;
using SkiaSharp;
using SolsaVel.Core.GarneRio.Models;
using System;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.SkiaLib.Camera;

public class SkiaCamera : IDisposable
{
    /// <summary>
    /// Stays null when the parameterless constructor is used; LerpFromTo then skips animation and
    /// jumps straight to the target with LookAt.
    /// </summary>
    private readonly ISkiaAnimator? _animator;
    private readonly Action? _onAnimationUpdate;

    /// <summary>
    /// Shared by projection changes and LerpTo.
    /// </summary>
    private readonly TimeSpan TransitionDuration = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Each projection has its own camera, so pan, zoom and rotation made in one mode are kept when
    /// switching away and back.
    /// </summary>
    private readonly SolsaVel.Core.Geometry.Camera2D _cameraPlan = new();
    private readonly SolsaVel.Core.Geometry.Camera2D _cameraFit = new();
    private readonly SolsaVel.Core.Geometry.Camera3D _camera3D = new();

    private readonly SolsaVel.Core.Geometry.CameraBackgroundEdit _cameraBackgroundEdit = new();
    /// <summary>
    /// _model3D is selected only for Free3D; every other projection uses _modelDefault.
    /// </summary>
    private readonly SolsaVel.Core.Geometry.Model _model3D = new();
    private readonly SolsaVel.Core.Geometry.Model _modelDefault = new();

    /// <summary>
    /// Rewritten on every animation tick by interpolation and selected as active whenever
    /// AnimatingTo has a value.
    /// </summary>
    private readonly SolsaVel.Core.Geometry.CameraTransition _cameraTransition = new();
    private readonly SolsaVel.Core.Geometry.Model _modelTransition = new();

    private IEdgeLabelController? _edgeLabelController;

    /// <summary>
    /// Start pose of the running interpolation; when a new lerp begins mid-animation this state is
    /// frozen and reused, so the new transition starts from the in-between pose.
    /// </summary>
    private SkiaTransitionState _currentTransitionState;
    private SkiaTransitionState _targetTransitionState;

    public SkiaCamera() {}

    /// <summary>
    /// Resolves the animator from the MvvmCross IoC container and invokes the supplied callback on
    /// each of its ticks.
    /// </summary>
    public SkiaCamera(Action onAnimationTick)
    {
        _onAnimationUpdate = onAnimationTick;
        _animator = Mvx.IoCProvider.Resolve<ISkiaAnimator>();

        _animator.OnAnimationTick += (_, _) => { _onAnimationUpdate?.Invoke(); };
    }

    public void RegisterEdgeLabelController(IEdgeLabelController edgeLabelController) =>
        _edgeLabelController = edgeLabelController;

    private bool IsDisposed { get; set; }

    /// <summary>
    /// The flag is set first so every public method that checks IsDisposed becomes a no-op.
    /// </summary>
    public void Dispose()
    {
        IsDisposed = true;
        _animator?.Dispose();
        _cameraPlan?.DisposeIfDisposable();
        _cameraFit?.DisposeIfDisposable();
        _camera3D?.DisposeIfDisposable();
        _cameraBackgroundEdit?.DisposeIfDisposable();
        _cameraTransition?.DisposeIfDisposable();
        _model3D?.DisposeIfDisposable();
        _modelDefault?.DisposeIfDisposable();
        _modelTransition?.DisposeIfDisposable();
    }

    /// <summary>
    /// Keys come from nameof, so RestoreFromBundle must use the same field names; the
    /// background-edit camera and the transition camera and model are not saved.
    /// </summary>
    public void SaveToBundle(IDictionary<string, object> state)
    {
        _model3D.SaveToBundle(nameof(_model3D), state);
        
        _modelDefault.SaveToBundle(nameof(_modelDefault), state);

        _camera3D.SaveToBundle(nameof(_camera3D), state);
        _cameraFit.SaveToBundle(nameof(_cameraFit), state);
        _cameraPlan.SaveToBundle(nameof(_cameraPlan), state);
    }

    public void RestoreFromBundle(IDictionary<string, object> state)
    {
        _model3D.RestoreFromBundle(nameof(_model3D), state);
        
        _modelDefault.RestoreFromBundle(nameof(_modelDefault), state);
        
        _camera3D.RestoreFromBundle(nameof(_camera3D), state);
        _cameraFit.RestoreFromBundle(nameof(_cameraFit), state);
        _cameraPlan.RestoreFromBundle(nameof(_cameraPlan), state);

        // Applied after the model restore, so a Quaternion stored under "surface" overrides the
        // restored 3D model rotation.
        if (state is not null && state.TryGetValue("surface", out var surfaceTilt) &&
            surfaceTilt is Quaternion tilt)
        {
            _model3D.SetRotation(tilt);
        }
    }

    /// <summary>
    /// Priority order: background edit wins over everything, then the transition camera while
    /// animating unless ignoreAnimation is set, then the camera for the mode; a null or unlisted
    /// mode falls back to the plan camera.
    /// </summary>
    private Geometry.Camera GetCameraForProjection(ProjectionModeEnum? projection, bool ignoreAnimation = false) =>
        projection switch
        {
            _ when IsBackgroundEdit => _cameraBackgroundEdit,
            _ when IsAnimating && !ignoreAnimation => _cameraTransition,
            ProjectionModeEnum.PlanView => _cameraPlan,
            ProjectionModeEnum.BestFitPlane => _cameraFit,
            ProjectionModeEnum.Free3D => _camera3D,
            _ => _cameraPlan
        };

    /// <summary>
    /// Background edit does not change the model; only an active transition or Free3D does.
    /// </summary>
    private Geometry.Model GetModelForProjection(ProjectionModeEnum? projection,
        bool ignoreAnimation = false) =>
        projection switch
        {
            _ when IsAnimating && !ignoreAnimation => _modelTransition,
            ProjectionModeEnum.Free3D => _model3D,
            _ => _modelDefault
        };

    /// <summary>
    /// AnimatingTo is set in LerpFromTo and cleared when the animation completes or by an immediate
    /// SetProjection.
    /// </summary>
    private bool IsAnimating => AnimatingTo.HasValue;

    public Geometry.Camera ActiveCamera => GetCameraForProjection(Projection);
    public Geometry.Model ActiveModel => GetModelForProjection(Projection);

    public Geometry.Model Model3D => _model3D;

    /// <summary>
    /// Read from ActiveCamera, so it follows the transition camera during an animation.
    /// </summary>
    public float UnitLength => ActiveCamera.ProjectedUnitLength;
    public BoxF WorldBounds { get; private set; }
    public float Size => WorldBounds.Size.Max();
    public float CanvasScale { get; private set; }
    public SizeF CanvasBounds { get; private set; }

    /// <summary>
    /// Divides by CanvasScale, the shorter canvas side, so that side spans one unit; an 800x600
    /// canvas gives scale 600, a width of 1.333 and a height of 1, and a rectangle starting at
    /// (-0.667, -0.5).
    /// </summary>
    public RectangleF ScreenBounds
    {
        get
        {
            var width = ActiveCamera.CanvasBounds.Width / CanvasScale;
            var height = ActiveCamera.CanvasBounds.Height / CanvasScale;
            var x = -width / 2;
            var y = -height / 2;
            return new RectangleF(x, y, width, height);
        }
    }

    /// <summary>
    /// Same normalisation as ScreenBounds but from this class's CanvasBounds; 800x600 gives 0.667
    /// and 0.5.
    /// </summary>
    public float NormalisedHalfWidth => CanvasBounds.Width / CanvasScale / 2;
    public float NormalisedHalfHeight => CanvasBounds.Height / CanvasScale / 2;

    public bool DisableManualRotation { get; set; }

    public bool IsBackgroundEdit { get; set; }

    public event EventHandler<float>? DidZoom;

    public ProjectionModeEnum? Projection { get; private set; }
    /// <summary>
    /// AnimatingTo is the target of the running transition; LastProcessed is the last mode passed
    /// to SetProjection and is used to drop repeated animated requests.
    /// </summary>
    private ProjectionModeEnum? AnimatingTo { get; set; }
    private ProjectionModeEnum? LastProcessed { get; set; }

    /// <summary>
    /// Uses the centre of the plan bounds as centroid; with more than two points it tries a
    /// best-fit plane that may replace centroidToUse and the normal, and on failure it logs and
    /// keeps the defaults (+Z normal, plan centroid).
    /// </summary>
    public void OnDataSet(BravodexResult? baseLayerResult, MeasurementMode mode)
    {
        if (IsDisposed)
        {
            return;
        }
        
        var centroid = baseLayerResult?.GetPlanBounds(mode).Center().XYZ();
        var centroidToUse = centroid;
        Vector3? planeNormal = Vector3.UnitZ;
        try
        {
            if (baseLayerResult?.Points?.Count > 2)
            {
                baseLayerResult?.GetBestFitPlane(ref centroidToUse, ref planeNormal);
            }
        }
        catch(Exception ex)
        {
            Logger.Singleton.Warn("SkiaCamera", $"Failed to generate best fit plane -> {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }

        if (planeNormal is not null)
        {
            // Negates the normal when its z is zero or below, e.g. (0,0,-1) becomes (0,0,1).
            if (Vector3.Dot(planeNormal.Value, -Vector3.UnitZ) >= 0)
            {
                planeNormal = -planeNormal;
            }

            // Rotates +Z by the rotation between +Z and the normal; if the result has a
            // non-negative Y, the normal is turned 180° about Z, which maps (x,y,z) to (-x,-y,z).
            var tilt = Math3D.AngleBetweenVectors(Vector3.UnitZ, planeNormal!.Value);
            var tiltedUp = Vector3.Transform(Vector3.UnitZ, tilt);
            if (Vector3.Dot(tiltedUp, Vector3.UnitY) >= 0)
            {
                planeNormal = Vector3.Transform(planeNormal!.Value,
                    Quaternion.CreateFromAxisAngle(Vector3.UnitZ, (float)Math.PI));
            }
        }

        // The plan and background-edit cameras look along +Z at the plan centroid; only the
        // best-fit camera uses the fitted centroid and normal, and null values fall back to the
        // origin and +Z.
        _cameraBackgroundEdit.SetOrientation(centroid ?? Vector3.Zero, Vector3.UnitZ);
        _cameraPlan.SetOrientation(centroid ?? Vector3.Zero, Vector3.UnitZ);
        _cameraFit.SetOrientation(centroidToUse ?? Vector3.Zero, planeNormal ?? Vector3.UnitZ);
    }

    public void SetProjection(
        ProjectionModeEnum projectionMode = ProjectionModeEnum.PlanView, 
        BoxF bounds = default,
        ViewInformation? viewInformation = null, 
        bool animate = true)
    {
        if (IsDisposed)
        {
            return;
        }

        // An animated request for the same mode as the previous call is dropped, while a
        // non-animated call always proceeds and can force a snap.
        if (LastProcessed == projectionMode && animate)
        {
            return;
        }
        else
        {
            LastProcessed = projectionMode;
        }

        // Switches immediately when animation is off, no projection has been set yet, or
        // transitions are disabled by the feature toggle; any running animation is cancelled and
        // the new active camera fits the bounds.
        if (!animate || Projection == null || !FeatureToggle.CameraTransitionsEnabled)
        {
            Projection = projectionMode;
            AnimatingTo = null;
            _animator?.Cancel();
            _edgeLabelController?.Invalidate();
            LookAt(bounds);
        }
        else
        {
            // Already animating toward this mode, so the running transition is left alone.
            if (AnimatingTo == projectionMode)
            {
                return;
            }

            // ignoreAnimation is true so the cameras and models of the actual modes are compared,
            // not the transition pair; IsBackgroundEdit still takes priority.
            var currentCamera = GetCameraForProjection(Projection, true);
            var targetCamera = GetCameraForProjection(projectionMode, true);
            var currentModel = GetModelForProjection(Projection, true);
            var targetModel = GetModelForProjection(projectionMode, true);

            // Two 2D cameras that already match are switched without animating.
            if (currentCamera is Geometry.Camera2D cameraPlan1
                && targetCamera is Geometry.Camera2D cameraPlan2
                && cameraPlan1.ApproximatelyTheSameAs(cameraPlan2))
            {
                Projection = projectionMode;
                AnimatingTo = null;
                _animator?.Cancel();
                _edgeLabelController?.Invalidate();
                LookAt(bounds);
            }
            else
            {
                // Projection changes only when the animation completes; until then it holds the
                // old mode while AnimatingTo holds the new one.
                LerpFromTo(projectionMode, currentCamera, targetCamera, currentModel, targetModel,
                    bounds, TransitionDuration, EasingFunction.Linear, () =>
                    {
                        Projection = projectionMode;
                        _edgeLabelController?.Invalidate();
                        // A scale factor of 0 or NaN resets the new camera to WorldBounds, using
                        // the negated default rotation from viewInformation or 0.
                        if (ActiveCamera is not { ScaleFactor: not (0 or float.NaN) })
                        {
                            ActiveCamera.Reset(WorldBounds, viewInformation != null
                                ? -viewInformation.GetDefaultRotation(projectionMode)
                                : 0);
                            // trigger a basic default if camera is stupid
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Ignored while animating; stores the bounds and resets every camera except the transition
    /// camera, using negated default rotations from viewState, or 0 when it is null.
    /// </summary>
    public void Reset(BoxF bounds, ViewInformation? viewState)
    {
        if (IsDisposed)
        {
            return;
        }

        if (IsAnimating) return;
        
        WorldBounds = bounds;
        _model3D.Reset(bounds.Centroid,viewState?.Model3D);

        _cameraBackgroundEdit.Reset(bounds, viewState != null
            ? -viewState.GetDefaultRotation(ProjectionModeEnum.PlanView)
            : 0);
        _cameraPlan.Reset(bounds, viewState != null
            ? -viewState.GetDefaultRotation(ProjectionModeEnum.PlanView)
            : 0);
        _cameraFit.Reset(bounds, viewState != null
            ? -viewState.GetDefaultRotation(ProjectionModeEnum.BestFitPlane)
            : 0);
        _camera3D.Reset(bounds, viewState != null
            ? -viewState.GetDefaultRotation(ProjectionModeEnum.Free3D)
            : 0);
    }

    /// <summary>
    /// CanvasScale is the shorter canvas side, and every camera, including the transition camera,
    /// gets the same dimensions.
    /// </summary>
    public void SetCanvasSize(SKImageInfo imageInfo)
    {
        CanvasBounds = new SizeF(imageInfo.Width, imageInfo.Height);
        CanvasScale = CanvasBounds.Min();
        _cameraBackgroundEdit.SetScreenDimensions((CanvasBounds.Width, CanvasBounds.Height), CanvasScale);
        _cameraPlan.SetScreenDimensions((CanvasBounds.Width, CanvasBounds.Height), CanvasScale);
        _cameraFit.SetScreenDimensions((CanvasBounds.Width, CanvasBounds.Height), CanvasScale);
        _camera3D.SetScreenDimensions((CanvasBounds.Width, CanvasBounds.Height), CanvasScale);

        _cameraTransition.SetScreenDimensions((CanvasBounds.Width, CanvasBounds.Height), CanvasScale);
    }

    /// <summary>
    /// In 3D a drag rotates the model rather than the camera, at dx·π / shorter side radians; a 300
    /// px drag on a 600 px side gives π/2. Other modes pan the active camera.
    /// </summary>
    public void MoveBy(Vector2 vector)
    {
        if (IsDisposed)
        {
            return;
        }

        if (IsAnimating) return;

        if (ActiveCamera is Geometry.Camera3D)
        {
            var dx = vector.X;
            var dy = vector.Y;

            var horizontalAngle = (float)(dx * Math.PI);
            var verticalAngle = (float)(dy * Math.PI);

            horizontalAngle /= CanvasBounds.Min();
            verticalAngle /= CanvasBounds.Min();

            _model3D.Rotate(horizontalAngle, verticalAngle, true);
        }
        else
        {
            ActiveCamera.MoveBy(vector);
        }
    }

    /// <summary>
    /// Pinch panning applies only to the 3D camera; in 2D modes it is ignored.
    /// </summary>
    public void MoveByPinch(Vector2 vector)
    {
        if (IsDisposed)
        {
            return;
        }

        if (IsAnimating) return;
        
        if (ActiveCamera is Geometry.Camera3D)
        {
            ActiveCamera.MoveBy(vector);
        }
    }

    public void SetScreenRotation(float radians)
    {
        if (IsDisposed)
        {
            return;
        }

        if (IsAnimating) return;
        
        ActiveCamera.SetRotation(radians);
    }

    /// <summary>
    /// DisableManualRotation blocks this gesture rotation but not SetScreenRotation.
    /// </summary>
    public void RotateBy(Vector2 pivot, float radians)
    {
        if (IsDisposed)
        {
            return;
        }

        if (IsAnimating) return;

        if (DisableManualRotation)
        {
            return;
        }

        ActiveCamera.RotateBy(pivot, radians);
    }

    /// <summary>
    /// DidZoom reports the same scale factor after the active camera has zoomed.
    /// </summary>
    public void ZoomBy(Vector2 pivot, float scale)
    {
        if (IsDisposed)
        {
            return;
        }

        if (IsAnimating) return;

        ActiveCamera.ZoomBy(pivot, scale);
        DidZoom?.Invoke(this, scale);
    }

    /// <summary>
    /// Not blocked while animating, when ActiveCamera is the transition camera; it also updates
    /// WorldBounds, which LerpFromTo checks for emptiness.
    /// </summary>
    public void LookAt(BoxF bounds)
    {
        if (IsDisposed)
        {
            return;
        }

        WorldBounds = bounds;
        ActiveCamera.LookAt(bounds);
    }

    /// <summary>
    /// Clones the active camera, fits the clone to bounds and eases from the current pose to it
    /// with the same model at both ends; a null Projection becomes the enum's default value.
    /// </summary>
    public void LerpTo(BoxF bounds, Action? onComplete = null)
    {
        if (IsDisposed)
        {
            return;
        }

        var to = ActiveCamera.Clone();
        to.LookAt(bounds);

        LerpFromTo(Projection.GetValueOrDefault(), ActiveCamera, to, ActiveModel, ActiveModel, bounds, TransitionDuration,
            EasingFunction.EaseInOut, onComplete);
    }

    private void LerpFromTo(ProjectionModeEnum? animatingTo, Geometry.Camera? currentCamera, Geometry.Camera? targetCamera,
        Geometry.Model? currentModel, Geometry.Model? targetModel, BoxF bounds, TimeSpan duration,
        EasingFunction easing, Action? onComplete = null)
    {
        if (IsDisposed)
        {
            return;
        }

        // With empty WorldBounds there is no animation: onComplete runs before LookAt, so in
        // SetProjection the new Projection is already set and LookAt fits the new mode's camera.
        if (WorldBounds.IsEmpty)
        {
            onComplete?.Invoke();
            LookAt(bounds);
            return;
        }

        if (_animator is null || _onAnimationUpdate is null)
        {
            Logger.Singleton.Warn("SkiaCamera", $"Trying to Lerp but no animator or animation callback setup");
            onComplete?.Invoke();
            LookAt(bounds);
            return;
        }

        // When already animating, the running animation is cancelled and the current interpolated
        // state is frozen as the new start; otherwise the current camera and the model matrix are
        // captured.
        if (IsAnimating)
        {
            _animator?.Cancel();
            _currentTransitionState.Freeze();
        }
        else
        {
            _currentTransitionState = new SkiaTransitionState(currentCamera!, (Matrix4x4)currentModel!);
        }

        AnimatingTo = animatingTo;
        _targetTransitionState = new SkiaTransitionState(targetCamera!, (Matrix4x4)targetModel!);

        // Seeds the transition camera and model with the start matrices and the target bounds, so
        // the first frame matches the start pose; each tick then interpolates into them by
        // progress.
        _cameraTransition.Overwrite(_currentTransitionState.V, _currentTransitionState.P, targetCamera!.WorldBounds,
            targetCamera.PlaneBounds);
        _modelTransition.Overwrite(_currentTransitionState.M);
        _animator?.Animate(duration, easing,
            p => _currentTransitionState.InterpolateTo(_targetTransitionState, p.Progress, _cameraTransition,
                _modelTransition),
            () =>
            {
                // AnimatingTo is cleared before onComplete, so inside the callback ActiveCamera is
                // no longer the transition camera.
                AnimatingTo = null;
                onComplete?.Invoke();
            });
    }

    /// <summary>
    /// Rotations are negated here and negated again by Reset, so passing this back to Reset
    /// restores the same rotations; a missing 3D state falls back to the default rotation.
    /// </summary>
    public ViewInformation GetViewInformation()
    {
        var viewState = new ViewInformation
        {
            RotationPlanView = -_cameraPlan?.CurrentRotation ?? 0,
            RotationBestFit = -_cameraFit?.CurrentRotation ?? 0,
            Model3D = _model3D?.GetSaveState() ?? Geometry.Model.GetDefault3DRotation()
        };
        return viewState;
    }

    /// <summary>
    /// Combines the active model matrix with the active camera matrix, multiplied model first.
    /// </summary>
    public static implicit operator Matrix4x4(SkiaCamera cam) => cam.ActiveModel.M * (Matrix4x4)cam.ActiveCamera;

    /// <summary>
    /// The same pair as a 2D Skia matrix, built by Concat of the model's converted matrix and the
    /// camera's SKMatrix.
    /// </summary>
    public static implicit operator SKMatrix(SkiaCamera cam) =>
        SKMatrix.Concat(cam.ActiveModel.M.ToSKMatrix(), (SKMatrix)cam.ActiveCamera);
}
