/*
 * Lets a RecyclerView's content be dragged or flung past either end, shifting the visible child
 * views by a translation, and animates them back afterwards. The view forwards each touch action
 * to its nested layout manager's SetState. The layout manager intercepts scroll calls, lets the
 * LinearLayoutManager base scroll as far as it can, and adds the unconsumed remainder, damped, to
 * OverscrollTotal. Children are translated by the negated total. When the touch ends, a
 * ValueAnimator drives the total back to zero, and Reset clears the translations. Scroll deltas
 * and animation frames are reported through OnScrolled, which the view re-raises as DidScroll.
 */
using System;

using Android.Animation;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using AndroidX.RecyclerView.Widget;
using MvvmCross.DroidX.RecyclerView;
using static Android.Animation.ValueAnimator;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using Plugin.CurrentActivity;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.SimpleBouncyRecyclerView")]
    public class SimpleBouncyRecyclerView : MvxRecyclerView
    {
        /// <summary>
        /// Normally carries the scroll delta from HandleScroll, but during bounce-back it carries
        /// the current OverscrollTotal truncated to int. The sender is then the Recycler or the
        /// animator respectively.
        /// </summary>
        public event EventHandler<int> DidScroll;

        private SimpleBouncyLayoutManager _layoutManager;

        public SimpleBouncyRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public SimpleBouncyRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs);
        }

        public SimpleBouncyRecyclerView(Context context, IAttributeSet attrs, int defStyle, IMvxRecyclerAdapter adapter) : base(context, attrs, defStyle, adapter)
        {
            Initialize(context, attrs);
        }

        /// <summary>
        /// Past the start, only children from this index upward are translated, so earlier attached
        /// children stay in place.
        /// </summary>
        public int StartIndex
        {
            get { return _layoutManager.StartIndex; }
            set { _layoutManager.StartIndex = value; }
        }

        /// <summary>
        /// Past the end, children from ChildCount - EndIndex - 1 down to 0 are translated: with 8
        /// children and EndIndex 2, indices 5 to 0 move and 6 and 7 stay.
        /// </summary>
        public int EndIndex
        {
            get { return _layoutManager.EndIndex; }
            set { _layoutManager.EndIndex = value; }
        }

        public double OverscrollAmount => _layoutManager.OverscrollTotal;

        public enum TouchState
        {
            Down,
            Up
        }

        /// <summary>
        /// Down and Move both map to Down, and SetState acts only on changes of state, so only
        /// press and release matter. The event still goes to base so normal scrolling and flinging
        /// happen.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                    _layoutManager.SetState(TouchState.Down);
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    _layoutManager.SetState(TouchState.Up);
                    break;
            }

            return base.OnTouchEvent(e);
        }

        private void Initialize(Context context, IAttributeSet attrs)
        {
            // The view's own attrs are passed so the layout manager reads the custom tension,
            // strength and index attributes.
            _layoutManager = new SimpleBouncyLayoutManager(context, attrs, 0, 0);
            _layoutManager.OnScrolled += OnLayoutManagerHandleScroll;

            this.SetLayoutManager(_layoutManager);
            // Turns off the platform edge effect, since the translation takes its place.
            this.OverScrollMode = OverScrollMode.Never;
        }

        private void OnLayoutManagerHandleScroll(object sender, int dy)
        {
            DidScroll?.Invoke(sender, dy);
        }

        public class SimpleBouncyLayoutManager : LinearLayoutManager
        {
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }
            public bool IsVertical => Orientation == RecyclerView.Vertical;
            public double OverscrollTotal { get; private set; }

            /// <summary>
            /// Tension divides the damping range: with Tension 2 the multiplier reaches zero at
            /// half of _maxOverscroll. Strength divides the 300 ms bounce duration, so Strength 2
            /// gives 150 ms.
            /// </summary>
            public float Tension { get; set; } = 1f;
            public float Strength { get; set; } = 1f;
            public event EventHandler<int> OnScrolled;
            private readonly int _animDuration = 300;
            /// <summary>
            /// A quarter of the usable height for vertical lists, or a third of the width
            /// otherwise; integer division happens before conversion, so a height of 2001 gives
            /// 500.
            /// </summary>
            private double _maxOverscroll;
            private TouchState _currentState = TouchState.Up;
            private IInterpolator _bounceInterpolator = new DecelerateInterpolator();
            private ValueAnimator _bounceBackAnimator;


            public SimpleBouncyLayoutManager(Context context) : base(context)
            {
                Initialize(context, null);
            }

            public SimpleBouncyLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
            {
                Initialize(context, null);
            }

            public SimpleBouncyLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
            {
                Initialize(context, attrs);
            }

            public override bool SupportsPredictiveItemAnimations() => false;

            public override int ScrollVerticallyBy(int dy, Recycler recycler, State state) => HandleScroll(dy, recycler, state);
            public override int ScrollHorizontallyBy(int dx, Recycler recycler, State state) => HandleScroll(dx, recycler, state);

            /// <summary>
            /// Release starts the bounce from the current total. A new press cancels any running
            /// bounce so the finger continues from wherever the animation left the total. Repeated
            /// identical states only store the state.
            /// </summary>
            public void SetState(TouchState state)
            {
                if (_currentState == TouchState.Down && state == TouchState.Up)
                {
                    BounceBack();
                }
                else if (_currentState == TouchState.Up && state == TouchState.Down)
                {
                    ClearAnimations();
                }
                _currentState = state;
            }

            private void Initialize(Context context, IAttributeSet attrs)
            {
                var height = 0;
                var width = 0;
                // API 30 and later use the window bounds minus system bar insets; older versions
                // use the default display metrics. Either way a current activity must exist when
                // this runs.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    var windowMetrics = CrossCurrentActivity.Current.Activity.WindowManager.CurrentWindowMetrics;
                    var insets = windowMetrics.WindowInsets.GetInsetsIgnoringVisibility(WindowInsets.Type.SystemBars());

                    width = windowMetrics.Bounds.Width() - insets.Left - insets.Right;
                    height = windowMetrics.Bounds.Height() - insets.Top - insets.Bottom;
                }
                else
                {
                    var metrics = new DisplayMetrics();
                    CrossCurrentActivity.Current.Activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
                    width = metrics.WidthPixels;
                    height = metrics.HeightPixels;
                }
                // Orientation is already set here, because the base constructor has run before
                // this body.
                _maxOverscroll = IsVertical ? height / 4 : width / 3;

                if (attrs != null)
                {
                    var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.SimpleBouncyRecyclerView);
                    Tension = a.GetFloat(Resource.Styleable.SimpleBouncyRecyclerView_tension, Tension);
                    Strength = a.GetFloat(Resource.Styleable.SimpleBouncyRecyclerView_strength, Strength);
                    StartIndex = a.GetInt(Resource.Styleable.SimpleBouncyRecyclerView_startindex, StartIndex);
                    EndIndex = a.GetInt(Resource.Styleable.SimpleBouncyRecyclerView_endindex, EndIndex);
                    // The TypedArray is recycled once all four values have been read.
                    a.Recycle();
                }
            }

            private int HandleScroll(int delta, Recycler recycler, State state)
            {
                OnScrolled?.Invoke(recycler, delta);

                // If already overscrolled and the delta points back toward the content, the delta
                // first reduces the overscroll instead of scrolling the list.
                if (Math.Abs(OverscrollTotal) > 0)
                {
                    if ((delta > 0 && OverscrollTotal < 0) || (delta < 0 && OverscrollTotal > 0))
                    {
                        // For example, a total of 40 and a delta of -10 bring the total to 30, and
                        // 0 is returned, so the list itself does not move.
                        if (Math.Abs(OverscrollTotal) >= Math.Abs(delta))
                        {
                            UpdateOverscroll(delta);
                            return 0;
                        }

                        if (Math.Abs(delta) > Math.Abs(OverscrollTotal))
                        {
                            delta = delta - (int)OverscrollTotal;
                            Reset();
                        }
                    }
                }

                // The base returns how far it really scrolled; the rest is what ran past the edge.
                // A delta of 40 with only 15 scrolled gives a movement of 25.
                var retVal = IsVertical ? base.ScrollVerticallyBy(delta, recycler, state) : base.ScrollHorizontallyBy(delta, recycler, state);
                var movement = delta - retVal;

                // The multiplier is 1 under a finger and 1.25 for flings, then falls as the total
                // grows. With _maxOverscroll 500, Tension 1 and a total of 250 under a finger, it
                // is 1 - 0.5 = 0.5, so a movement of 25 adds 12.5.
                var overscrollMultiplier = _currentState == TouchState.Down ? 1 : 1.25;
                overscrollMultiplier = overscrollMultiplier - (Math.Abs(OverscrollTotal) / (_maxOverscroll * (1 / Tension)));

                UpdateOverscroll(movement * overscrollMultiplier);

                return retVal;
            }

            private void UpdateOverscroll(double overscroll)
            {
                // Negligible changes are dropped, so no translation or animation restart happens
                // for them.
                if (Math.Abs(overscroll) < double.Epsilon)
                {
                    return;
                }

                OverscrollTotal += overscroll;

                TranslateCells();

                // With no finger down, as when a fling hits an edge, the bounce restarts from the
                // new total on every update.
                if(_currentState == TouchState.Up)
                {
                    BounceBack();
                }
            }

            private void TranslateCells()
            {
                // A positive total means the content was pushed past the end; zero or negative
                // uses the start branch.
                if (OverscrollTotal > 0)
                {
                    OverscrollEnd();
                }
                else
                {
                    OverscrollStart();
                }
            }

            private void TranslateCell(int index)
            {
                var child = NullSafeGetChildAt(index);
                if (child != null)
                {
                    if (IsVertical)
                    {
                        // The negated total moves the content opposite to the overscroll and is
                        // truncated to whole pixels.
                        child.TranslationY = (int)-OverscrollTotal;
                    }
                    else
                    {
                        child.TranslationX = (int)-OverscrollTotal;
                    }
                }
            }

            private void BounceBack()
            {
                // The previous animator is detached first, so only one animator writes
                // OverscrollTotal at a time.
                ClearAnimations();

                _bounceBackAnimator = ValueAnimator.OfFloat((float)OverscrollTotal, 0f);
                _bounceBackAnimator.SetInterpolator(_bounceInterpolator);
                _bounceBackAnimator.SetDuration((int)(_animDuration * (1 / Strength)));
                _bounceBackAnimator.Update += BounceBackUpdate;
                _bounceBackAnimator.AnimationEnd += BounceBackEnded;
                _bounceBackAnimator.AnimationCancel += BounceBackEnded;

                _bounceBackAnimator.Start();
            }

            private void BounceBackUpdate(object sender, AnimatorUpdateEventArgs e)
            {
                OverscrollTotal = (double)e.Animation.AnimatedValue;
                TranslateCells();
                // Reports the total itself rather than a delta, so DidScroll listeners see the
                // animated position.
                OnScrolled?.Invoke(sender, (int)OverscrollTotal);
            }

            private void BounceBackEnded(object sender, EventArgs e)
            {
                // Both a normal end and a cancel finish by zeroing all translations and the total.
                Reset();
            }

            private void OverscrollStart()
            {
                for (int i = StartIndex; i < ChildCount; i++)
                {
                    TranslateCell(i);
                }
            }

            private void OverscrollEnd()
            {
                for (int i = ChildCount - EndIndex - 1; i >= 0; i--)
                {
                    TranslateCell(i);
                }
            }

            private void Reset()
            {
                // Clears every attached child, including any that OverscrollStart or OverscrollEnd
                // skipped.
                for (int i = 0; i < ChildCount; i++)
                {
                    var child = NullSafeGetChildAt(i);

                    if (child != null)
                    {
                        if (IsVertical)
                        {
                            child.TranslationY = 0;
                        }
                        else
                        {
                            child.TranslationX = 0;
                        }
                    }
                }

                ClearAnimations();

                OverscrollTotal = 0;
            }

            private void ClearAnimations()
            {
                if (_bounceBackAnimator != null)
                {
                    // The handlers are removed before Cancel, so cancelling here does not fire
                    // BounceBackEnded and re-enter Reset.
                    _bounceBackAnimator.Update -= BounceBackUpdate;
                    _bounceBackAnimator.AnimationEnd -= BounceBackEnded;
                    _bounceBackAnimator.AnimationCancel -= BounceBackEnded;
                    _bounceBackAnimator.Cancel();
                    _bounceBackAnimator = null;
                }
            }

            /// <summary>
            /// Returns null for out-of-range indices, which can come from the StartIndex and
            /// EndIndex loop bounds when they exceed the number of attached children.
            /// </summary>
            private View NullSafeGetChildAt(int index)
            {
                if (index >= 0 && index < ChildCount)
                {
                    return GetChildAt(index);
                }

                return null;
            }
        }
    }
}
