/*
 * Draws an animated guide over a door that acts as the anchor while a room is being added: a
 * pulsing ring at one end of the door opening and a short arrow pointing across it. Each data
 * update pulls the current AddRoomState through a delegate and, only when the state changes,
 * either starts a looping one-second animation or cancels it. The animation callback writes three
 * progress fields, and Render reads them on each frame to size, fade and offset what it draws. The
 * anchor door and state are read through delegates rather than stored.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using BravaFen;
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan.Decorators;

public class AddRoomGuideDecoration : RendererDecoration
{
    private readonly Func<AddRoomState> _getCurrentState;
    private readonly Func<ISkiaAnimator?> _getAnimator;
    private readonly Func<Door?> _getAnchor;
    private readonly Func<BravodexPoint?> _getFirstPoint;

    /// <summary>
    /// Last state seen by OnDataUpdated; Render and the helpers branch on this cached value, not on
    /// a fresh delegate call.
    /// </summary>
    private AddRoomState _currentState;
    private float _ringRadius;
    private float _ringAlpha;
    private float _arrowOffset;
    
    public AddRoomGuideDecoration(
        Func<AddRoomState> getCurrentState, 
        Func<ISkiaAnimator?> getAnimator, 
        Func<Door?> getAnchor, 
        Func<BravodexPoint?> getFirstPoint)
    {
        _getCurrentState = getCurrentState;
        _getAnimator = getAnimator;
        _getAnchor = getAnchor;
        _getFirstPoint = getFirstPoint;

        _currentState = AddRoomState.None;
        _ringRadius = 0;
        _ringAlpha = 0;
        _arrowOffset = 0;
    }

    public override DetailLayer RenderAt => DetailLayer.InFront;

    /// <summary>
    /// If no animator is available this returns before caching the new state, so Render keeps
    /// drawing for the previous state until an animator appears.
    /// </summary>
    public override void OnDataUpdated(BoxF bounds)
    {
        base.OnDataUpdated(bounds);

        var animator = _getAnimator?.Invoke();
        if (animator == null)
            return;
        
        var newState = _getCurrentState?.Invoke() ?? AddRoomState.None;
        if (_currentState == newState)
            return;

        _currentState = newState;

        // Waiting states start the pulse, matched or sampled states stop it, and None, Done or
        // unknown states leave any running animation as it is.
        switch (_currentState)
        {
            // Start when we're waiting on any of the following
            case AddRoomState.WaitingOnFirstAnchor:
            case AddRoomState.WaitingOnSecondAnchor:
            case AddRoomState.WaitingOnFirstRoomPoint:
                StartAnimation(animator);
                break;
            
            // Don't start, make sure we're not animating.
            case AddRoomState.SecondAnchorMatched:
            case AddRoomState.FirstRoomPointSampled:
                animator?.Cancel();
                break;
            
            case AddRoomState.None:
            case AddRoomState.Done:
            default:
                break;
        }
    }

    /// <summary>
    /// Cancels any running animation before starting a new one-second ease-in-out run; onComplete
    /// calls this method again, so the pulse repeats until the animator is cancelled.
    /// </summary>
    private void StartAnimation(ISkiaAnimator? animator)
    {
        animator?.Cancel();
        
        animator?.Animate(
            TimeSpan.FromSeconds(1),
            EasingFunction.EaseInOut,
            onAnimate: args =>
            {
                // At progress 0.25 the ring is a quarter of its full size at alpha 0.75, and the
                // arrow offset is |1 - 0.5| = 0.5; the offset falls to 0 at progress 0.5 and
                // climbs back to 1, so the arrow moves in and out once per cycle.
                _ringRadius = args.Progress;
                _ringAlpha = 1f - _ringRadius;
                _arrowOffset = MathF.Abs(1 - args.Progress * 2);
            },
            onComplete: () =>
            {
                StartAnimation(animator);
            });
    }
    
    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var anchor = _getAnchor?.Invoke();
        if (_currentState is AddRoomState.None or AddRoomState.Done || anchor == null)
            return;

        var doorOpeningStart = anchor.OpeningStartPoint.ToProjVector2(camera);
        var doorOpeningEnd = anchor.OpeningEndPoint.ToProjVector2(camera);

        var doorOpening = doorOpeningEnd - doorOpeningStart;
        var width = anchor.ProjectedThickness(camera);

        // The arrow runs perpendicular to the door opening; it is flipped while waiting on the
        // first room point so it points to the other side of the door.
        var directionNorm = VectorUtilities.Normalize(doorOpening.Perpendicular());
        if (_currentState == AddRoomState.WaitingOnFirstRoomPoint)
            directionNorm = -directionNorm;

        // The ring marks the end of the opening while waiting on the second anchor and the start
        // of it in every other state.
        var ringRenderLocation = _currentState == AddRoomState.WaitingOnSecondAnchor ?
            doorOpeningEnd : 
            doorOpeningStart;

        // The arrow tip stops one wall thickness short of the ring, pulled back by up to a quarter
        // unit length as the offset pulses, and its tail lies half a unit length further back, so
        // the arrow always points toward the ring.
        var directionArrowEndpoint = ringRenderLocation - (directionNorm * width);
        directionArrowEndpoint -= directionNorm * _arrowOffset * camera.UnitLength / 4;
        var directionArrowOriginPoint = directionArrowEndpoint - directionNorm * 0.5f * camera.UnitLength;
        
        RenderDirectionArrow(canvas, theme, directionArrowOriginPoint, directionArrowEndpoint);
        // The ring grows from zero to twice the door's projected thickness as the animation
        // progresses.
        RenderPulsingCircle(canvas, theme, ringRenderLocation, 0, width * 2);
        RenderFirstPointPillar(canvas, camera, theme);
    }

    private void RenderFirstPointPillar(SKCanvas canvas, SkiaCamera camera, SkiaTheme theme)
    {
        var firstPoint = _getFirstPoint?.Invoke();
        if (_currentState != AddRoomState.FirstRoomPointSampled ||
            firstPoint == null)
            return;
    }

    private void RenderPulsingCircle(SKCanvas canvas, SkiaTheme theme, Vector2 point, float minSize, float maxSize)
    {
        if (_currentState is AddRoomState.None or AddRoomState.SecondAnchorMatched or AddRoomState.FirstRoomPointSampled)
            return;

        float currentSize = minSize + (maxSize - minSize) * _ringRadius;
        float currentAlpha = _ringAlpha * 255;

        // ErrorLinePaint belongs to the theme and is shared with other renderers, so its colour is
        // saved here and put back after the faded circle is drawn.
        var previousColor = theme.ErrorLinePaint.Color;

        // Draw the fading circle
        theme.ErrorLinePaint.Color = theme.ErrorColor.WithAlpha((byte)currentAlpha);
        canvas.DrawCircle(point.X, point.Y, currentSize, theme.ErrorLinePaint);

        theme.ErrorLinePaint.Color = previousColor;
    }

    // Directional arrow pulsing in the direction of drawing
    private void RenderDirectionArrow(SKCanvas canvas, SkiaTheme theme, Vector2 arrowBegin, Vector2 arrowEnd)
    {
        if (_currentState is AddRoomState.None or AddRoomState.SecondAnchorMatched or AddRoomState.FirstRoomPointSampled)
            return;
        
        using var directionArrowPaint = new SKPaint()
        {
            Style = SKPaintStyle.Stroke,
            Color = theme.ErrorColor,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true
        };
        
        // The arrow is drawn twice as thick as the theme's normal lines.
        directionArrowPaint.StrokeWidth = theme.LinePaint.StrokeWidth * 2;
        
        var dir = arrowEnd - arrowBegin;
        var dist = dir.Length();
        
        // Line
        canvas.DrawLine(arrowBegin.X, arrowBegin.Y, arrowEnd.X, arrowEnd.Y, directionArrowPaint);
        
        // Arrow
        {
            // Each arrowhead stroke is the shaft direction turned 135 degrees either way, one
            // third of the shaft length; with a shaft of half a unit length, each stroke is one
            // sixth of a unit.
            var directionNorm1 = Vector2.Normalize(dir.Rotate(-3f * Math.PI / 4f));
            var endOfArrow1 = arrowEnd + directionNorm1 * (dist / 3);
            var directionNorm2 = Vector2.Normalize(dir.Rotate( 3f * Math.PI / 4f));
            var endOfArrow2 = arrowEnd + directionNorm2 * (dist / 3);
            
            canvas.DrawLine(arrowEnd.X, arrowEnd.Y, endOfArrow1.X, endOfArrow1.Y, directionArrowPaint);
            canvas.DrawLine(arrowEnd.X, arrowEnd.Y, endOfArrow2.X, endOfArrow2.Y, directionArrowPaint);
        }
    }
}
