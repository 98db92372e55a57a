/*
 * Draws a target-mode measurement view on a SkiaSharp canvas. It shows walked points from the
 * first layer, target circles with crosshairs, ticks on hit targets, a datum line, dotted walked
 * paths, a dashed line and arrow toward the current target edge, a compass axis widget and a ring
 * animation when a target is hit. Data arrives through SetTargets and the base class's
 * drawing-data-changed hook, which refreshes decorations, may start the hit animation and refits
 * the camera to CalcBounds. DoRender then runs the draw steps in a fixed back-to-front order under
 * a static lock that also guards data changes, orientation changes and taps. Shared theme paints
 * are recoloured for individual draws and set back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using SolsaVel.Core.Utilities;

using BravaFen;

using MvvmCross;

namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Pan, rotation and zoom gestures are reported as not handled. SetOrientation and the bundle
/// save/restore members have empty bodies.
/// </summary>
public class TargetRenderer: SkiaRenderer, ISkiaTargetRenderer, ISkiaAnimateableRenderer, ISkiaCameraRenderer
{
    // System
    private readonly SkiaCamera _camera;
    /// <summary>
    /// Resolved from the MvvmCross container at construction. Its ticks are re-raised as this
    /// renderer's OnAnimationTick.
    /// </summary>
    private readonly ISkiaAnimator _animator;
    /// <summary>
    /// Reads the clip rect and camera through lambdas, so it sees their current values on every
    /// render rather than the values at construction.
    /// </summary>
    private ISkiaVisibiltyController _visibiltyController;
    /// <summary>
    /// Static, so one lock is shared by every TargetRenderer instance, not only by this one.
    /// </summary>
    private static readonly object LockObject = new object();
    /// <summary>
    /// Last compass alignment accepted by OrientationChange. Its DatumOffset rotates both the
    /// camera and the axis compass widget.
    /// </summary>
    private CompassAlignmentData _compassData;
    /// <summary>
    /// Backing field for the lazily resolved TargetInformationService property.
    /// </summary>
    private ITargetInformationService _targetInformationService;
    /// <summary>
    /// Raised on animator ticks and on camera callbacks, so both kinds of change surface through
    /// one event.
    /// </summary>
    public EventHandler OnAnimationTick { get; set; }

    // Target information
    private bool IsAnimating { get; set; }

    /// <summary>
    /// Reads the backing field rather than the lazy property. Until TargetInformationService has
    /// been read once, Finished is false.
    /// </summary>
    private bool Finished => _targetInformationService?.Finished ?? false;

    // Data
    public SkiaCamera? Camera => _camera;

    // Paint
    private SKBitmap? _tickBitmap;
    
    /// <summary>
    /// Resolved on first access and cached. Mvx.IoCProvider is null-checked, so the result can be
    /// null if no provider exists yet.
    /// </summary>
    private ITargetInformationService TargetInformationService => _targetInformationService ??= Mvx.IoCProvider?.Resolve<ITargetInformationService>();


    /// <summary>
    /// Tapping selects points only while no measurement is running.
    /// </summary>
    protected override bool PointSelectionEnabled => !MeasurementInProgress;

    // Caching
    private readonly SKPath _tempBezierRawPath = new SKPath();
    /// <summary>
    /// Reset and rebuilt on every RenderTriangle call instead of allocating a new path each time.
    /// </summary>
    private readonly SKPath _trianglePath = new SKPath();
    /// <summary>
    /// Fade-in alpha for each hit target, keyed by the TargetPointInformation instance. An entry is
    /// added when a target first appears as the last hit. Its presence also stops the hit animation
    /// from starting again for that target. Entries are kept for the life of the renderer.
    /// </summary>
    private readonly Dictionary<TargetPointInformation, float> _targetAlphaAnimationValues = new ();
    /// <summary>
    /// Replaced wholesale by SetTargets. A null argument becomes an empty list, so the render
    /// methods can iterate it directly.
    /// </summary>
    private List<TargetPointInformation> TargetsStatus { get; set; } = new();
    /// <summary>
    /// Drawn behind or in front of the layer content, but only when no measurement is running.
    /// </summary>
    private readonly List<IRendererDecoration> _decorations = new List<IRendererDecoration>();
    /// <summary>
    /// Progress of the hit-ring animation, from 0 to 1. It is reset to 0 when the animation starts
    /// and when it completes.
    /// </summary>
    private float _hitTargetAnim = 0.0f;
    
    /// <summary>
    /// Uses the parameterless base constructor. Otherwise it performs the same setup as the themed
    /// constructor below.
    /// </summary>
    public TargetRenderer()
    {
        _animator = Mvx.IoCProvider.Resolve<ISkiaAnimator>();
        _animator.OnAnimationTick += (_, _) => OnAnimationTick?.Invoke(this, EventArgs.Empty);

        // The camera callback raises OnAnimationTick, so camera-driven motion such as LerpTo
        // reaches listeners the same way animator ticks do.
        _camera = new SkiaCamera(() =>
        {
            OnAnimationTick?.Invoke(this, EventArgs.Empty);
        });
        // Base screen rotation of 90 degrees. OrientationChange adds the compass datum offset on
        // top of this.
        _camera.SetScreenRotation(FloatExtensions.RAD_90);

        _visibiltyController = new SkiaVisibilityController(() => _localClipRect, () => Camera);

        // Within each DetailLayer group, the decorations render in the order they are added here.
        _decorations.Add(new ScaleGridDecoration());
        _decorations.Add(new ScaleMarkerDecoration());
        _decorations.Add(new ClipRegionDecoration(_visibiltyController));
    }

    /// <summary>
    /// Identical setup to the parameterless constructor, but passes the theme to the base class.
    /// </summary>
    public TargetRenderer(SkiaTheme theme):
        base(theme)
    {
        _animator = Mvx.IoCProvider.Resolve<ISkiaAnimator>();
        _animator.OnAnimationTick += (_, _) => OnAnimationTick?.Invoke(this, EventArgs.Empty);

        _camera = new SkiaCamera(() =>
        {
            OnAnimationTick?.Invoke(this, EventArgs.Empty);
        });
        _camera.SetScreenRotation(FloatExtensions.RAD_90);

        _visibiltyController = new SkiaVisibilityController(() => _localClipRect, () => Camera);

        _decorations.Add(new ScaleGridDecoration());
        _decorations.Add(new ScaleMarkerDecoration());
        _decorations.Add(new ClipRegionDecoration(_visibiltyController));
    }

    /// <summary>
    /// Each decoration is disposed before the list is cleared. The base class is disposed last,
    /// after this class's own resources.
    /// </summary>
    public override void Dispose()
    {
        _visibiltyController?.Dispose();
        _camera?.Dispose();
        _decorations?.ForEach(x => x.Dispose());
        _decorations?.Clear();

        base.Dispose();
    }

    /// <summary>
    /// Passes the new canvas size to the camera before the base class reacts to the image info.
    /// </summary>
    public override void OnImageInfoSet()
    {
        _camera?.SetCanvasSize(this.ImageInfo);
        base.OnImageInfoSet();
    }

    /// <summary>
    /// Fetched from the theme on first use and cached. A null result is not cached, so the theme is
    /// asked again on the next access.
    /// </summary>
    private SKBitmap TickBitmap => _tickBitmap ??= Theme.GetTargetTick(ExportBitmapHandler);

    public void SetTargets(List<TargetPointInformation> targets) => TargetsStatus = targets ?? new ();
    
    /// <summary>
    /// Compass data is replaced only when target-mode auto-rotate is enabled and compass simulation
    /// is not disabled. Otherwise the previous _compassData is kept. The rotation is re-applied
    /// either way: a DatumOffset of 30 gives 90° + 30° = 120°, expressed in radians.
    /// </summary>
    public void OrientationChange(CompassAlignmentData compassData)
    {
        lock (LockObject)
        {
            if (MeasurementModeOptionSettings.TargetModeAutoRotateEnabled &&
                !DeveloperSettings.SimulateDeviceCompassDisabled)
                _compassData = compassData;

            _camera.SetScreenRotation(FloatExtensions.RAD_90 + Math3D.DegreeToRadians(_compassData.DatumOffset));
        }
    }

    /// <summary>
    /// Runs after the base class processes new drawing data, all under the shared lock.
    /// </summary>
    protected override void DoDrawingDataChanged()
    {
        base.DoDrawingDataChanged();
        
        lock (LockObject)
        {
            // Each decoration receives a freshly calculated bounds box, so CalcBounds runs once
            // per decoration.
            _decorations?.ForEach(x => x.OnDataUpdated(CalcBounds()));

            // Manual camera rotation is locked for the whole duration of a measurement.
            _camera.DisableManualRotation = MeasurementInProgress;
            if (MeasurementInProgress)
            {
                // The hit animation starts at most once per target, because the fade-in entry for
                // that target is added in the same step.
                var lastHit = GetLastHitTarget();
                if (lastHit != null && !_targetAlphaAnimationValues.ContainsKey(lastHit))
                {
                    IsAnimating = true;
                    _hitTargetAnim = 0;
                    _targetAlphaAnimationValues.Add(lastHit, 0);

                    // The animation runs for 2 seconds with ease-in-out. Alpha climbs at twice the
                    // progress rate, so it reaches 1 halfway through: progress 0.25 gives alpha
                    // 0.5, and progress 0.5 gives alpha 1. On completion the ring progress is
                    // cleared and the camera snaps to the current bounds.
                    _animator.Animate(TimeSpan.FromSeconds(2), EasingFunction.EaseInOut, p =>
                    {
                        var progress = p.Progress;
                        _targetAlphaAnimationValues[lastHit] = System.Math.Min(1, progress * 2);
                        _hitTargetAnim = progress;
                    }, () =>
                    {
                        _hitTargetAnim = 0;
                        IsAnimating = false;
                        _camera.LookAt(CalcBounds());
                    });
                }
            }

            // The camera is not refitted during the animation. The completion callback performs
            // the LookAt once the animation ends.
            if (!IsAnimating)
                UpdateCamera();
        }        
    }

    /// <summary>
    /// Returns the last entry whose Status is true. A null Status counts as not hit.
    /// </summary>
    private TargetPointInformation GetLastHitTarget() => TargetsStatus.LastOrDefault(x => x.Status ?? false);

    /// <summary>
    /// Snaps the camera with LookAt unless a measurement is running and the first layer has at
    /// least 3 default points. In that case it eases there with LerpTo and snaps once the lerp
    /// finishes. If Layers is null, the count comparison is false, so the camera snaps.
    /// </summary>
    private void UpdateCamera()
    {
        var bounds = CalcBounds();

        if (!(Layers?.FirstOrDefault()?.Points?.Count(x => x.IsDefaultPoint()) >= 3) || !MeasurementInProgress)
            _camera.LookAt(bounds);
        else
            _camera.LerpTo(bounds, () => _camera.LookAt(bounds));
    }
    
    /// <summary>
    /// The call order is the z-order: decorations behind, then target graphics, lines and paths,
    /// nodes, compass and hit rings, then decorations in front.
    /// </summary>
    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        lock (LockObject)
        {
            // Visibility tracking is prepared before any step calls CheckPoint or CheckEdge.
            // IsDrawingVisible is read only after every step has reported.
            _visibiltyController.PrerenderSetup();

            // Dims the theme's UI alpha when something is selected, so unselected content recedes.
            Theme.AlphaForSelectedUI(HasSelection);

            RenderPreLayersDecorations(canvas);
            RenderTargetRadius(canvas);
            RenderDistanceToTargetEdge(canvas);
            RenderTargetTicks(canvas);
            RenderTargetBullseyes(canvas);
            RenderDatumLine(canvas);
            RenderLastWalkedDots(canvas);
            RenderSelectedWalkedDots(canvas);
            RenderDirectionArrow(canvas);
            RenderNodes(canvas);
            RenderAxisCompass(canvas);
            RenderLastHitAnimation(canvas);
            RenderPostLayersDecorations(canvas);

            IsDrawingVisible = _visibiltyController.IsDrawingVisible;
        }
    }

    private void RenderPreLayersDecorations(SKCanvas canvas)
    {
        if (MeasurementInProgress)
            return;

        foreach (var d in _decorations.Where(x => x.RenderAt == DetailLayer.Behind))
            d.Render(Theme, canvas, _camera);
    }

    private void RenderPostLayersDecorations(SKCanvas canvas)
    {
        if (MeasurementInProgress)
            return;

        foreach (var d in _decorations.Where(x => x.RenderAt == DetailLayer.InFront))
            d.Render(Theme, canvas, _camera);
    }

    /// <summary>
    /// Walks every layer, not just the first. Layers whose Points are null or empty are skipped.
    /// </summary>
    private void RenderNodes(SKCanvas canvas)
    {
        var layers = Layers.Where(layer => (layer?.Points?.Any()).GetValueOrDefault());
        foreach (var layer in layers)
        {
            foreach (var point in layer.Points)
            {
                RenderNode(layer, point, canvas);
            }
        }
    }

    /// <summary>
    /// Draws three expanding, fading rings around the last hit point, each starting a quarter of
    /// the animation later than the one before. At _hitTargetAnim 0.4, the ring amounts are 0.8,
    /// 0.3 and a clamped 0. Each ring's radius goes from NodeSelectedRadius up to 4× that value,
    /// and its alpha is 1 minus the amount. Ring 0 finishes at progress 0.5 and ring 2 at 1.0.
    /// </summary>
    private void RenderLastHitAnimation(SKCanvas canvas)
    {
        if (!MeasurementInProgress || !IsAnimating)
            return;

        var lastTarget = GetLastHitTarget();
        var bravodexPoint = lastTarget?.HitBravodexPoint;

        var position = bravodexPoint.ToProjVector2(_camera);
        var finalRadius = Theme.NodeSelectedRadius * 4;

        var defaultRadius = Theme.NodeSelectedRadius;

        for (int i = 0; i < 3; i++)
        {
            var animationsValue = i switch
            {
                0 => _hitTargetAnim * 2,
                1 => (_hitTargetAnim - 0.25f) * 2,
                2 => (_hitTargetAnim - 0.50f) * 2,
                _ => _hitTargetAnim
            };

            var animAmt = animationsValue.Clamp(0, 1);

            var r = defaultRadius + (finalRadius - defaultRadius) * animAmt;
            var alpha = 1 - animAmt;

            // Tap target
            Theme.TargetCircleStroke.Color = Theme.TargetCircleStroke.Color.WithAlpha(alpha);
            canvas.DrawCircle(position.X, position.Y, r, Theme.TargetCircleStroke);
            // Restores the stroke's alpha after each ring so the shared theme paint is left
            // opaque.
            Theme.TargetCircleStroke.Color = Theme.TargetCircleStroke.Color.ResetAlpha();
        }
    }

    /// <summary>
    /// During a measurement, draws a dotted spline from the last hit point through every later
    /// walked point. If no target has been hit, the spline starts at the second default point. At
    /// least two default points are required.
    /// </summary>
    private void RenderLastWalkedDots(SKCanvas canvas)
    {
        if (!MeasurementInProgress ||
            !MeasurementModeOptionSettings.TargetModeWalkedDotsEnabled || Finished)
            return;

        var points = Layers?.FirstOrDefault()?.Points ?? new ();

        if (points.Count(x => x.IsDefaultPoint()) < 2)
            return;

        var lastTarget = TargetsStatus?.LastOrDefault(x => x.Status ?? false);
        var fromPoint = lastTarget?.HitBravodexPoint ?? points.Second(x => x.IsDefaultPoint());

        // SkipWhile drops points only up to the first one at or after fromPoint's timestamp. It
        // acts as a start filter only if Points are ordered by Timestamp.
        var controlPoints =
            points
                .SkipWhile(x => x.Timestamp < fromPoint.Timestamp)
                .Select(x => x.ToProjVector2(_camera))
                .Select(x => new float[2] { x.X, x.Y})
                .ToList();
        // The spline is written into the reused path, replacing whatever it held from the previous
        // draw.
        Plot2DCurve.CreateSpline(_tempBezierRawPath, controlPoints, controlPoints.Count);

        canvas.DrawPath(_tempBezierRawPath, Theme.DottedLinePaint);
    }

    /// <summary>
    /// Outside a measurement, when a point is selected, draws the dotted walked path up to the
    /// selected point. The path starts from the last hit target before it, or from the second
    /// default point if there is none.
    /// </summary>
    private void RenderSelectedWalkedDots(SKCanvas canvas)
    {
        if (MeasurementInProgress || SelectedPoint == -1)
            return;

        var points = Layers?.FirstOrDefault()?.Points ?? new ();

        if (points.Count(x => x.IsDefaultPoint()) < 2)
            return;

        var to = GetSelectedPoint();
        if (to == null)
            return;

        // Only hits strictly earlier than the selected point count. This gives the segment walked
        // since the most recent target reached before the selection.
        var lastTarget = TargetsStatus?.LastOrDefault(x => (x.Status ?? false) && x.HitBravodexPoint != null && x.HitBravodexPoint.Timestamp < to.Timestamp);
        var fromPoint = lastTarget?.HitBravodexPoint ?? points.Second(x => x.IsDefaultPoint());
        // When the selection is itself the starting point, there is no segment to draw.
        if (fromPoint.ID == to.ID)
            return;

        var controlPoints =
            points
                .SkipWhile(x => x.Timestamp < fromPoint.Timestamp)
                .Where(x => x.Timestamp <= to.Timestamp)
                .Select(x => x.ToProjVector2(_camera))
                .Select(x => new float[2] { x.X, x.Y})
                .ToList();
        
        // A spline needs at least two control points.
        if (controlPoints.Count < 2)
            return;
        
        // Saved so the shared paint can be restored after it is recoloured for the selected-UI
        // state.
        var color = Theme.DottedLinePaint.Color;

        // Set custom color
        Theme.DottedLinePaint.AlphaPaintForSelectedUI(false);
        
        Plot2DCurve.CreateSpline(_tempBezierRawPath, controlPoints, controlPoints.Count);
        canvas.DrawPath(_tempBezierRawPath, Theme.DottedLinePaint);

        // Reset color
        Theme.DottedLinePaint.Color = color;
    }

    /// <summary>
    /// Draws only points that pass IsIgnoreOrDefaultPoint. Hit points and result points keep the
    /// theme colour, and all others use IgnoreColor. During a measurement, hit points are not drawn
    /// here at all. The result start point is drawn as a square, and every other point as a circle.
    /// </summary>
    private void RenderNode(SkiaLayerData layer, BravodexPoint point, SKCanvas canvas)
    {
        if (!point.IsIgnoreOrDefaultPoint())
            return;

        var color = Theme.SkiaColor;

        // A point counts as hit when it is the hit point of a target that is not skipped during
        // measurement.
        var isHit = TargetsStatus.Any(x => x.HitBravodexPoint?.ID == point.ID && !x.SkipDuringMeasurement);
        // A point counts as a result point when it is the layer result's start, finish or second
        // point.
        var isResult =
            layer?.Result?.FinishPoint?.ID == point.ID ||
            layer?.Result?.Points?.SecondOrDefault()?.ID == point.ID ||
            layer?.Result?.StartPoint?.ID == point.ID;
        if (!isHit && !isResult)
            color = Theme.IgnoreColor;

        if (isHit && MeasurementInProgress)
            return;

        // Use an alpha paint when its not a point selection
        var curColor = Theme.PointPaint.Color;
        // Dims the node colour while something is selected. The selected node itself is redrawn at
        // full colour further down.
        Theme.PointPaint.Color = SKPaintExtensions.AlphaColorForSelectedUI(color, HasSelection);
        
        var position = point.ToProjVector2(_camera);
        // The square has side 2 × NodeRadius and is centred on the point, matching the circle's
        // diameter.
        if (point.ID == layer?.Result?.StartPoint?.ID)
            canvas.DrawRect(position.X - Theme.NodeRadius, position.Y - Theme.NodeRadius, Theme.NodeRadius * 2, Theme.NodeRadius * 2, Theme.PointPaint);
        else
            canvas.DrawCircle(position.X, position.Y, Theme.NodeRadius, Theme.PointPaint);

        // Hit points get an extra target-stroke ring at the selected radius.
        if (isHit)
            canvas.DrawCircle(position.X, position.Y, Theme.NodeSelectedRadius, Theme.TargetCircleStroke);

        _visibiltyController.CheckPoint(position);

        // If this point is selected, restore the original color
        if (SelectedLayer == layer?.LayerIndex && SelectedPoint >= 0 && SelectedPoint < layer?.Points?.Count && point.ID == layer?.Points[SelectedPoint].ID)
        {
            // The selected node is redrawn in the full theme colour over the dimmed one, and a
            // selection ring is added around it.
            Theme.PointPaint.Color = Theme.SkiaColor;
            canvas.DrawCircle(position.X, position.Y, Theme.NodeRadius, Theme.PointPaint);
            canvas.DrawCircle(position.X, position.Y, Theme.NodeSelectedRadius, Theme.SelectedLinePaint);
        }

        // Reset the color
        Theme.PointPaint.Color = curColor;
    }

    /// <summary>
    /// Targets with no matching status entry, or flagged to skip, are not drawn. During a
    /// measurement, targets whose Status is still null are hidden too. So only targets marked true
    /// or false appear then, while outside a measurement every non-skipped target appears.
    /// </summary>
    private void RenderTargetRadius(SKCanvas canvas)
    {
        var targets = Layers?.FirstOrDefault()?.Result?.TargetPoints;
        if (!targets?.Any() ?? true)
            return;

        foreach (var targetPoint in targets)
        {
            // Matches entries to target points with ==, so the entry must refer to the same target
            // point as the layer result.
            var map = TargetsStatus?.Find(x => x.TargetBravodexPoint == targetPoint);
            if (map?.SkipDuringMeasurement ?? true)
                continue;

            if (map.Status == null && MeasurementInProgress)
                continue;
            
            RenderSingleTargetRadius(canvas, targetPoint.ToProjVector2(_camera), (float)targetPoint.TargetRadius);
        }
    }


    /// <summary>
    /// Converts the world radius to screen units with the camera's UnitLength. While measuring, the
    /// radius never drops below NodeSelectedRadius. Four crosshair ticks of length r/4 are centred
    /// on the circle: with r = 40, c = 10, each tick runs from 35 to 45 pixels out from the centre.
    /// </summary>
    private void RenderSingleTargetRadius(SKCanvas canvas, Vector2 tp, float radius)
    {
        var defaultRadius = MeasurementInProgress ? Theme.NodeSelectedRadius : 0; 
        
        var r = System.MathF.Max(defaultRadius, _camera.UnitLength * radius);
        var c = r / 4;

        // Tap target
        canvas.DrawCircle(tp.X, tp.Y, r, Theme.TargetCircleStroke);

        // Crosshairs
        canvas.DrawLine(tp.X + r + (c / 2), tp.Y, tp.X + r - (c / 2), tp.Y, Theme.TargetCircleStroke);
        canvas.DrawLine(tp.X - r + (c / 2), tp.Y, tp.X - r - (c / 2), tp.Y, Theme.TargetCircleStroke);

        // Crosshairs
        canvas.DrawLine(tp.X, tp.Y + r + (c / 2), tp.X, tp.Y + r - (c / 2), Theme.TargetCircleStroke);
        canvas.DrawLine(tp.X, tp.Y - r + (c / 2), tp.X, tp.Y - r - (c / 2), Theme.TargetCircleStroke);

        // Only the centre is reported for visibility, not the circle's extent.
        _visibiltyController.CheckPoint(tp);
    }

    /// <summary>
    /// During a measurement, draws a filled circle, a tick bitmap and the target ring for every
    /// non-skipped target whose Status is true. The fill and bitmap use the target's fade-in alpha.
    /// A hit target with no fade entry is drawn with alpha 0.
    /// </summary>
    private void RenderTargetTicks(SKCanvas canvas)
    {
        if (!MeasurementInProgress)
            return;

        var defaultRadius = MeasurementInProgress ? Theme.NodeSelectedRadius : 0; 
        foreach (var target in TargetsStatus)
        {
            if (target?.SkipDuringMeasurement ?? true)
                continue;

            if (!target.Status.GetValueOrDefault())
                continue;

            // Positioned and sized from TargetInformation, not from the layer's target point.
            var position = target.TargetInformation.ToProjVector2(_camera);
            var radius = System.MathF.Max(defaultRadius, _camera.UnitLength * target.TargetInformation.Radius);
            var alpha = _targetAlphaAnimationValues.ContainsKey(target) ? _targetAlphaAnimationValues[target] : 0;
            
            Theme.CompleteTargetPaint.Color = Theme.CompleteTargetPaint.Color.WithAlpha(alpha);
            Theme.BitmapPaintMediumQuality.Color = Theme.BitmapPaintMediumQuality.Color.WithAlpha(alpha);
            
            // Tick
            canvas.DrawCircle(position.X, position.Y, radius, Theme.CompleteTargetPaint);

            if (TickBitmap != null)
            {
                // The rect is the destination: a square of side radius centred on the target, so
                // the tick fills half the circle's diameter.
                var w = radius;
                var h = radius;
                SKRect srcRect = new SKRect(position.X - w/2, position.Y - h/2, position.X + w/2, position.Y + h/2);
                canvas.DrawBitmap(TickBitmap, srcRect, Theme.BitmapPaintMediumQuality);
            }
            
            RenderSingleTargetRadius(canvas, position, target.TargetInformation.Radius);
            
            // Restores alpha on both shared paints before the next target.
            Theme.CompleteTargetPaint.Color = Theme.CompleteTargetPaint.Color.ResetAlpha();
            Theme.BitmapPaintMediumQuality.Color = Theme.BitmapPaintMediumQuality.Color.ResetAlpha();
        }
    }

    /// <summary>
    /// Draws a small filled dot in each target. During a measurement this covers only targets whose
    /// Status is false. Otherwise it covers every non-skipped target. The dot radius is min(2 ×
    /// NodeSelectedRadius, radius / 5): with NodeSelectedRadius 10 and radius 40, that is min(20,
    /// 8) = 8.
    /// </summary>
    private void RenderTargetBullseyes(SKCanvas canvas)
    {
        var defaultRadius = MeasurementInProgress ? Theme.NodeSelectedRadius : 0; 
        var targets = Layers?.FirstOrDefault()?.Result?.TargetPoints;
        if (!targets?.Any() ?? true)
            return;

        foreach (var targetPoint in targets)
        {
            var map = TargetsStatus?.Find(x => x.TargetBravodexPoint == targetPoint);
            if (map?.SkipDuringMeasurement ?? true)
                continue;

            if (map.Status != false && MeasurementInProgress)
                continue;
            
            // Draw inner most circle for target radius
            // We want to always make sure we have some highlight for the target
            var position = targetPoint.ToProjVector2(_camera);
            
            var radius = System.MathF.Max(defaultRadius, _camera.UnitLength * (float)targetPoint.TargetRadius);
            var r = System.MathF.Min(Theme.NodeSelectedRadius * 2, radius / 5);
            canvas.DrawCircle(position.X, position.Y, r, Theme.CompleteTargetPaint);
        }        
    }

    /// <summary>
    /// Draws the datum line from the first default point to the second. Any further points are
    /// ignored.
    /// </summary>
    private void RenderDatumLine(SKCanvas canvas)
    {
        var layer = (Layers?.FirstOrDefault()?.Points ?? new ()).Where(x => x.IsDefaultPoint()).ToList();
        if (layer.Count < 2)
            return;
        
        var from = layer[0].ToProjVector2(_camera);
        var to = layer[1].ToProjVector2(_camera);
        canvas.DrawLine(new SKPoint(from.X, from.Y), new SKPoint(to.X, to.Y), Theme.LinePaint);
        // Both the endpoints and the connecting edge are reported for visibility.
        _visibiltyController.CheckEdgeAndPoints(from, to);
    }

    /// <summary>
    /// A wide, round-capped stroke in the background colour is drawn first, then a half-alpha
    /// dashed line on top. The dash gaps therefore show the background stroke rather than the
    /// drawing beneath. The step is hidden while the hit animation runs.
    /// </summary>
    private void RenderDistanceToTargetEdge(SKCanvas canvas)
    {
        if (!MeasurementInProgress || Finished || IsAnimating)
            return;

        var edge = TargetInformationService.PointToTargetEdge;        
        if (edge == null)
            return;
        
        var from = edge.Start.ToProjVector2(_camera);
        var to = edge.End.ToProjVector2(_camera);

        using var intermediaryDash = new SKPaint { StrokeCap = SKStrokeCap.Round, Color = Theme.BackgroundColorFillPaint.Color, StrokeWidth = Theme.LinePaint.StrokeWidth * 3, IsAntialias = true};

        Theme.DashedLinePaint.Color = Theme.DashedLinePaint.Color.WithAlpha(0.5f);
        canvas.DrawLine(from.X, from.Y, to.X, to.Y, intermediaryDash);
        canvas.DrawLine(from.X, from.Y, to.X, to.Y, Theme.DashedLinePaint);
        Theme.DashedLinePaint.Color = Theme.DashedLinePaint.Color.ResetAlpha();
        _visibiltyController.CheckEdge(from, to);
    }

    /// <summary>
    /// Draws a short arrow from the current position toward the target edge. Its start is pushed
    /// out along the direction, so it clears the hit target's ring.
    /// </summary>
    private void RenderDirectionArrow(SKCanvas canvas)
    {
        if (!MeasurementInProgress ||
            !MeasurementModeOptionSettings.TargetModeArrowEnabled ||
            Finished || IsAnimating)
            return;

        var edge = TargetInformationService.PointToTargetEdge;        
        if (edge == null)
            return;
        
        var from = edge.Start.ToProjVector2(_camera);
        var to = edge.End.ToProjVector2(_camera);
        
        // Arrow to target
        var dir = (to - from);
        // The length is a quarter of the edge, clamped to 10–25% of the canvas width divided by
        // the current scale. With a width of 1000 and scale 2, that is 50 to 125. An edge of 800
        // gives 200, which is clamped to 125.
        var l = dir.Length() * 0.25f;
        dir = Vector2.Normalize(dir);
        
        var maxLengthMod = (ImageInfo.Width / _currentScale) * 0.25f;
        var minLengthMod = (ImageInfo.Width / _currentScale) * 0.1f;
        l = System.Math.Min(l, maxLengthMod);
        l = System.Math.Max(l, minLengthMod);
        
        // Scale up with the selected target ring
        var maxRingSize = l * 0.33f;
        // Inside the hit zone, the arrow starts further out by the last hit target's screen
        // radius. If that target or its information is missing, it moves out by a further l
        // instead.
        if (TargetInformationService.InHitTargetZone)
        {
            var overlayZone = 
                TargetsStatus
                    .LastOrDefault(x => x.Status ?? false);
            maxRingSize += overlayZone?.TargetInformation?.Radius * _camera.UnitLength ?? l; 
        }

        from += dir * maxRingSize;
        // The arrow keeps length l after its start is moved.
        to = from + (dir * l);

        // Screen angle of the shaft, used to orient the arrowhead.
        var s = System.MathF.Atan2(to.Y - from.Y, to.X - from.X);

        // The shaft width is capped at 10% of the arrow length, so short arrows stay slender.
        var lineWidth = Theme.LineWidth * 3 / _currentScale;
        lineWidth = lineWidth > l * 0.1f ? l * 0.1f : lineWidth;
        
        using var thickLineDash = new SKPaint { 
            Style = SKPaintStyle.Stroke, 
            Color = Theme.SkiaColor,
            StrokeWidth = lineWidth,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true};
        canvas.DrawLine(from.X, from.Y, to.X, to.Y, thickLineDash); 
        
        // Each arm of the arrowhead is min(l/2, 5 × line width) long. After rotating to the shaft
        // angle, the turns of −45° and then a further −90° make both arms point back from the tip,
        // one on each side of the shaft.
        var arrowAngle = System.MathF.Min(l * 0.5f, lineWidth * 5);
        using (new SKAutoCanvasRestore(canvas))
        {
            canvas.RotateRadians(s, to.X, to.Y);
            canvas.RotateRadians(-FloatExtensions.RAD_45, to.X, to.Y);
            canvas.DrawLine(to.X, to.Y, to.X, to.Y - arrowAngle, thickLineDash); 
            canvas.RotateRadians(-FloatExtensions.RAD_90, to.X, to.Y);
            canvas.DrawLine(to.X, to.Y, to.X, to.Y - arrowAngle, thickLineDash);
        }
    }

    /// <summary>
    /// Builds a triangle with its apex at (0, height) and a base of the given width along y = 0. It
    /// is drawn at (x, y) after rotating −90° plus angle about that point. The saved canvas state
    /// is restored afterwards.
    /// </summary>
    private void RenderTriangle(SKCanvas canvas, float x, float y, SKPaint paint, float angle, float height, float width)
    {
        _trianglePath.Reset();
        _trianglePath.MoveTo(0,height);
        _trianglePath.LineTo(-width / 2, 0);
        _trianglePath.LineTo(width / 2, 0);
        _trianglePath.Close();
        
        using (new SKAutoCanvasRestore(canvas))
        {
            canvas.RotateRadians(-FloatExtensions.RAD_90, x, y);
            canvas.RotateRadians(angle, x, y);
            canvas.Translate(x, y);
            
            // Rotate both paths so at angle 0 the active target is facing upwards
            canvas.DrawPath(_trianglePath, paint);
        }
    }
    /// <summary>
    /// Draws a fixed-position compass circle with two opposing triangles and a label above the
    /// bottom UI area. The camera transform is discarded so it stays in screen space. Its centre
    /// sits at x = 64dp + 50dp and y = Height − 256dp − 50dp.
    /// </summary>
    private void RenderAxisCompass(SKCanvas canvas)
    {
        if (!MeasurementInProgress ||
            !MeasurementModeOptionSettings.TargetModeAxisDisplayEnabled)
            return;

        using (new SKAutoCanvasRestore(canvas))
        {
            // The shared stroke width is multiplied by _currentScale and divided back at the end,
            // so the paint returns to its previous width.
            Theme.TargetCircleStroke.StrokeWidth *= _currentScale;
            
            // Draw AR edge display location
            var padding = Theme.ScaleByDensity(64);
            var bottomUiAreaHeight = Theme.ScaleByDensity(256);
            var x = padding;
            var y = ImageInfo.Height - bottomUiAreaHeight;
            var r = Theme.ScaleByDensity(100) / 2;
            var cx = x + r;
            var cy = y - r;
            
            // Undo any transformations and draw facing to compass
            canvas.ResetMatrix();
            // Rotated by the negative datum offset about the widget centre.
            canvas.RotateRadians(-Math3D.DegreeToRadians(_compassData.DatumOffset), cx, cy);
            
            canvas.DrawCircle(cx, cy, r, Theme.TargetCircleStroke);

            var height = r * 2 / 3;
            var width = r * 0.9f;
            
            // The two triangles point in opposite directions, each drawn with a different paint.
            RenderTriangle(canvas, cx, cy, Theme.CompleteTargetPaint, -Math3D.DegreeToRadians(90), width, height);
            RenderTriangle(canvas, cx, cy, Theme.IgnorePointPaint, Math3D.DegreeToRadians(90), width, height);
            
            // The matrix is cleared again so the label is drawn unrotated.
            canvas.ResetMatrix();
            
            var c = Theme.BoldLabelText.Color;
            Theme.BoldLabelText.Color = Theme.SkiaColor;
            // The label baseline sits two cap heights below the circle.
            var adjusty = Theme.BoldLabelText.FontMetrics.CapHeight * 2;
            canvas.DrawText(Strings.Localisation.Setting_Out_Axis_Ref_Edge, cx, cy + r + adjusty, Theme.BoldLabelText);
            Theme.BoldLabelText.Color = c;
            
            // Reset tx
            Theme.TargetCircleStroke.StrokeWidth /= _currentScale;
        }
    }
    
    #region Methods

    /// <summary>
    /// Returns an empty box if there are no layers, if any layer lacks a Result, or if the first
    /// layer has no default points with XYZ. During an unfinished measurement it frames a small set
    /// of points. Otherwise it frames all targets and default points. Each point's box is grown by
    /// its TargetRadius: (10,5) with radius 2 and (20,8) with radius 0 give x 8..20 and y 3..8,
    /// which is BoxF(8,3,0,12,5,0).
    /// </summary>
    private BoxF CalcBounds()
    {
        if (Layers == null ||
            !Layers.Any() ||
            Layers.Any(x => x.Result == null))
            return BoxF.Empty;
        
        var pointsInLayers = new List<BravodexPoint>();

        // Collects the target points from every layer's result, not just the first layer's.
        var targets = Layers.SelectMany(x => x.Result?.TargetPoints).ToList() ?? new ();
        var allPoints = Layers?.FirstOrDefault()?.Points?.Where(x => x.IsDefaultPoint()).ToList() ?? new ();
        
        // Default point bounds
        if (allPoints.Any() != true || allPoints.All(x => x.XYZ == null))
            return BoxF.Empty;

        if (MeasurementInProgress && !Finished)
        {
            var lastPoint = allPoints.LastOrDefault();
            var firstPoint = allPoints.FirstOrDefault();

            var noActualWalkedPoints = allPoints.Count < 2;
            // True when every target's status entry is true. With no targets at all, All also
            // returns true.
            var allAreTargets = targets.All(x => TargetsStatus?.Find(y => y.TargetBravodexPoint == x)?.Status == true);
            if (noActualWalkedPoints)
            {
                // Grow radially from firstPoint with targets & lastPoint
                // This makes the screen grow + focus on the world even when theres no walked points
                pointsInLayers.AddRange(allPoints);
            }            
            else if (allAreTargets)
            {
                // We dont have any non targets to calculate bounds from
                // Use last points from walkedpoints for center
                pointsInLayers.Add(lastPoint);
                pointsInLayers.Add(firstPoint);
            }
            else
            {
                // Most common case
                // Toggle between a target and lastpoint
                // Since we dont know the exact trajectory from a hit its resonable to toggle between walked + target
                // We can assume if there was a lifted walk, it is an area unseen, so a quick toggle between the two
                // paints a good picture
                pointsInLayers.Add(lastPoint);
                // The first target, in result order, whose Status is false, which is the next one
                // still to be reached.
                var nextTarget = targets.FirstOrDefault(x => TargetsStatus?.Find(y => y.TargetBravodexPoint == x)?.Status == false);
                if (nextTarget != null)
                    pointsInLayers.Add(nextTarget);
                // Calculate on all points as well, to keep a smaller fov, otherwise we'll get slightly bigger bounds when target is hit
                if (allPoints.Count > 1)
                    pointsInLayers.Add(allPoints[allPoints.Count - 2]);
                // Together with the previous step, this adds up to the two default points before
                // the last one.
                if (allPoints.Count > 2)
                    pointsInLayers.Add(allPoints[allPoints.Count - 3]);
            }
        }
        else
        {
            if (targets?.Any() == true)
                pointsInLayers.AddRange(targets);

            if (allPoints?.Any() == true)
                pointsInLayers.AddRange(allPoints);
        }

        if (pointsInLayers?.Any() != true)
            return BoxF.Empty;

        // Start at opposite extremes, so the first point sets all four bounds.
        var minx = double.MaxValue;
        var maxx = double.MinValue;
        var miny = double.MaxValue;
        var maxy = double.MinValue;
        foreach (var pt in pointsInLayers)
        {
            // XYZ[0] and XYZ[1] are treated as x and y. The Z component is ignored, and the box is
            // flat with depth 0.
            var x1 = pt.XYZ[0] - pt.TargetRadius;
            var x2 = pt.XYZ[0] + pt.TargetRadius;
            var y1 = pt.XYZ[1] - pt.TargetRadius;
            var y2 = pt.XYZ[1] + pt.TargetRadius;

            if (x1 < minx)
                minx = x1;

            if (x2 > maxx)
                maxx = x2;

            if (y1 < miny)
                miny = y1;

            if (y2 > maxy)
                maxy = y2;
        }

        return new BoxF((float)minx, (float)miny, 0, (float)(maxx - minx), (float)(maxy-miny), 0);
    }

    /// <summary>
    /// Resets the camera to the current bounds at −90°, then re-applies the stored compass
    /// orientation on top.
    /// </summary>
    public void Reset()
    {
        _camera.Reset(CalcBounds(), ViewInformation.CreateWithAngle(-FloatExtensions.RAD_90)); 
        OrientationChange(_compassData);
    }

    public void SetOrientation(ViewInformation viewInformation)
    {
    }

    public void SaveToBundle(IDictionary<string, object> bundle)
    {
    }

    public void RestoreFromBundle(IDictionary<string, object> bundle)
    {
    }

    /// <summary>
    /// Returning false reports the pan as not handled by this renderer.
    /// </summary>
    public bool DidHandlePan(SKPoint canvasPoint, Vector2 vector)
    {
        return false;
    }

    public bool DidHandleRotation(Vector2 pivot, float radians)
    {
        return false;
    }

    public bool DidHandleZoom(Vector2 pivot, float scale)
    {
        return false;
    }

    /// <summary>
    /// Titles the selected point of the first layer. If it is the hit point of a status entry, the
    /// title is numbered by that entry's 1-based position: the third entry gives 3. Otherwise the
    /// generic point title is used.
    /// </summary>
    public override string GetSelectedTitle()
    {
        if (SelectedPoint == -1)
            return base.GetSelectedTitle();
        
        var layer = Layers?.FirstOrDefault();
        if (layer?.Points?.Count <= SelectedPoint)
            return Strings.Localisation.Measurement_Selected_Point_Title;
        
        var point = layer.Points[SelectedPoint];
        var target = TargetsStatus?.FirstOrDefault(x => (x.HitBravodexPoint?.ID == point.ID));
        var index = TargetsStatus?.IndexOf(target) ?? -1;

        return index == -1 ?
            Strings.Localisation.Measurement_Selected_Point_Title :
            string.Format(Strings.Localisation.Measurement_Selected_Target_Point_Title, index + 1);
    }

    /// <summary>
    /// Cycles the selection through first-layer default points within 4 × NodeSelectedRadius of the
    /// tap. With candidates [3, 7, 9]: a previous selection of 7 moves to 9, 9 wraps to 3, and any
    /// selection outside the candidates starts at 3. The selection is cleared first, so a tap near
    /// no point leaves nothing selected.
    /// </summary>
    public override void OnDrawingTapped(SKPoint canvasPoint)
    {
        if (!PointSelectionEnabled || BlockAllSelection)
            return;
        
        lock (LockObject)
        {
            var selectedIndex = SelectedPoint;
            SelectedLayer = -1;
            SelectedPoint = -1;

            var tp = canvasPoint.ToVector2();
            var minTapDist = Theme.NodeSelectedRadius * 4;

            var tapCandidates = new List<int>();
            var layer = Layers?.FirstOrDefault();
            if (layer == null)
                return;
            
            // Find all the points that are tapped in the drawings
            for (var p = 0; p < layer.Points.Count; p++)
            {
                if (!layer.Points[p].IsDefaultPoint())
                    continue;
                
                var point = layer.Points[p].ToProjVector2(_camera);
                var distance = Vector2.Distance(tp, point);
                if (distance < minTapDist)
                    tapCandidates.Add(p);
            }

            if (tapCandidates.Count <= 0)
                return;
                
            // See if the currently selected item is in the tap candidates
            var currentPointIndex = tapCandidates.IndexOf(selectedIndex);

            // Otherwise just increment by one
            var newIndex = currentPointIndex + 1;

            // If the index reached the end of the tap candidates, reset it
            if (newIndex >= tapCandidates.Count)
                newIndex = 0;

            // The layer index is 0 because only the first layer is searched.
            SelectedLayer = 0;
            SelectedPoint = tapCandidates[newIndex];
        }
    }

    /// <summary>
    /// Steps the selection in Timestamp order, not list order, among points passing
    /// IsIgnoreOrDefaultPoint in the first layer. Moving forward picks the smallest timestamp
    /// greater than the current one, and moving back picks the largest smaller one. At either end
    /// the selection wraps to the earliest or latest point.
    /// </summary>
    public override void IncrementSelectedPoint(bool forward)
    {
        if (SelectedLayer < 0 || SelectedLayer >= Layers?.Count)
            return;
        
        var current = GetSelectedPoint();
        if (current == null)
            return;
        
        var currentTimestamp = current.Timestamp;
        int indexOfChange = -1;

        // A sentinel set to the opposite extreme, so the first qualifying point always replaces
        // it.
        var extremes = forward ? double.MaxValue : double.MinValue;
        var layer = Layers?.FirstOrDefault();
        var points = layer?.Points;
        if (points == null)
            return;
        
        for (var p = 0; p < points.Count; p++)
        {
            var point = points[p];
            if (!point.IsIgnoreOrDefaultPoint())
                continue;

            if (forward)
            {
                if (point.Timestamp < extremes && point.Timestamp > currentTimestamp)
                {
                    extremes = point.Timestamp;
                    indexOfChange = p;
                }
            }
            else
            {
                if (point.Timestamp > extremes && point.Timestamp < currentTimestamp)
                {
                    extremes = point.Timestamp;
                    indexOfChange = p;
                }
            }
        }

        // No point lies beyond the current one in the chosen direction, so the selection wraps
        // around.
        if (indexOfChange == -1)
        {
            var nextPoint = forward ? layer.Points.Where(x => x.IsIgnoreOrDefaultPoint()).MinBy(x => x.Timestamp) : 
                layer.Points.Where(x => x.IsIgnoreOrDefaultPoint()).MaxBy(x => x.Timestamp);

            // Converted back to a list index, since SelectedPoint indexes Points.
            indexOfChange = layer.Points.IndexOf(nextPoint);
        }
        SelectedPoint = indexOfChange;
    }
    
    #endregion
}
