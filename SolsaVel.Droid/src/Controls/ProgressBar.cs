// A measurement timer bar: its progress is a time on the whole timer (green, then yellow, then red stage); in demo
// mode it runs on from TimerRemaining to the end of the stage that time falls in, then raises OnDemoComplete.
using System;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.ProgressBar")]
    public class ProgressBar : Android.Widget.ProgressBar
    {
        MeasurementTimerDurations _timerDurations;
        TimeSpan _timerRemaining;
        ValueAnimator _demo;

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler OnDemoComplete;

        public MeasurementTimerDurations TimerDurations
        {
            get => _timerDurations;
            set
            {
                _timerDurations = value;
                Max = (int)(value?.TotalDuration.TotalMilliseconds ?? 0);
                Progress = (int)_timerRemaining.TotalMilliseconds;
            }
        }

        public TimeSpan TimerRemaining
        {
            get => _timerRemaining;
            set
            {
                _timerRemaining = value;
                Progress = (int)value.TotalMilliseconds;
            }
        }

        public bool TimerInDemoMode
        {
            get => _demo != null;
            set
            {
                if (value == TimerInDemoMode) return;
                if (value) StartDemo();
                else StopDemo();
            }
        }

        void StartDemo()
        {
            if (TimerDurations == null) return;
            var stageEnds = new[] { TimerDurations.GreenDuration, TimerDurations.GreenDuration + TimerDurations.YellowDuration, TimerDurations.TotalDuration };
            var end = stageEnds.FirstOrDefault(x => x > _timerRemaining, TimerDurations.TotalDuration);
            var demo = _demo = ValueAnimator.OfFloat((float)_timerRemaining.TotalMilliseconds, (float)end.TotalMilliseconds);
            demo.SetDuration((long)(end - _timerRemaining).TotalMilliseconds);
            demo.SetInterpolator(new LinearInterpolator());
            demo.Update += (s, e) => Progress = (int)(float)e.Animation.AnimatedValue;
            // A demo stopped early also ends its animator; only a demo that ran to its end completes.
            demo.AnimationEnd += (s, e) => { if (_demo == demo) OnDemoComplete?.Invoke(this, EventArgs.Empty); };
            demo.Start();
        }

        void StopDemo()
        {
            var demo = _demo;
            _demo = null;
            demo.Cancel();
            Progress = (int)_timerRemaining.TotalMilliseconds;
        }
    }
}
