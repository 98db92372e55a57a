// Stands in for SkiaScene.TouchManipulation: gesture event arguments and a recogniser turning touch events into pan, pinch and taps.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using TouchTracking;

namespace SkiaScene.TouchManipulation
{
    public class TapEventArgs : EventArgs
    {
        public TapEventArgs(SKPoint viewPoint) => ViewPoint = viewPoint;
        public SKPoint ViewPoint { get; }
    }

    public delegate void TapEventHandler(object sender, TapEventArgs args);

    public class PanEventArgs : EventArgs
    {
        public PanEventArgs(SKPoint previousPoint, SKPoint newPoint, TouchActionType touchActionType)
        {
            PreviousPoint = previousPoint; NewPoint = newPoint; TouchActionType = touchActionType;
        }
        public SKPoint PreviousPoint { get; }
        public SKPoint NewPoint { get; }
        public TouchActionType TouchActionType { get; }
    }

    /// <summary>One finger moves from PreviousPoint to NewPoint while the other rests at PivotPoint.</summary>
    public class PinchEventArgs : PanEventArgs
    {
        public PinchEventArgs(SKPoint previousPoint, SKPoint newPoint, SKPoint pivotPoint, TouchActionType touchActionType)
            : base(previousPoint, newPoint, touchActionType) => PivotPoint = pivotPoint;
        public SKPoint PivotPoint { get; }
    }

    public class TouchGestureRecognizer
    {
        private readonly Dictionary<long, SKPoint> _touches = new Dictionary<long, SKPoint>();
        private SKPoint _pressPoint;
        private DateTime _pressTime, _lastTapTime;
        private bool _moved;

        private static readonly TimeSpan TapTimeout = TimeSpan.FromMilliseconds(300);
        private const float TapSlop = 10;

        public event EventHandler<PanEventArgs> OnPan;
        public event EventHandler<PinchEventArgs> OnPinch;
        public event TapEventHandler OnSingleTap;
        public event TapEventHandler OnDoubleTap;

        public void ProcessTouchEvent(long id, TouchActionType type, SKPoint location)
        {
            switch (type)
            {
                case TouchActionType.Pressed:
                    _touches[id] = location;
                    _moved = _touches.Count > 1;
                    _pressPoint = location;
                    _pressTime = DateTime.UtcNow;
                    break;
                case TouchActionType.Moved:
                case TouchActionType.Released:
                case TouchActionType.Cancelled:
                    if (!_touches.TryGetValue(id, out var previous)) return;
                    _moved |= SKPoint.Distance(location, _pressPoint) > TapSlop;
                    if (_touches.Count == 1) OnPan?.Invoke(this, new PanEventArgs(previous, location, type));
                    else OnPinch?.Invoke(this, new PinchEventArgs(previous, location, _touches.First(t => t.Key != id).Value, type));
                    if (type == TouchActionType.Moved) { _touches[id] = location; return; }
                    _touches.Remove(id);
                    if (type == TouchActionType.Released && _touches.Count == 0 && !_moved && DateTime.UtcNow - _pressTime < TapTimeout) Tap(location);
                    break;
            }
        }

        private void Tap(SKPoint location)
        {
            var now = DateTime.UtcNow;
            var isDouble = now - _lastTapTime < TapTimeout;
            _lastTapTime = isDouble ? DateTime.MinValue : now;
            (isDouble ? OnDoubleTap : OnSingleTap)?.Invoke(this, new TapEventArgs(location));
        }
    }
}
