// Stand-in for Android.Views, Android.Views.Animations, Android.Views.InputMethods and Android.Animation: views hold their
// state and children, animations jump to their end values at once (raising Update and AnimationEnd), nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum OverScrollMode { Always, IfContentScrolls, Never }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, ButtonPress = 11, ButtonRelease = 12 }
    [Flags] public enum SoftInput { StateAlwaysHidden = 3, AdjustResize = 0x10 }
    public interface IViewParent { }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }
        public float RawX { get; set; }
        public float RawY { get; set; }
    }

    public class View : Java.Lang.Object
    {
        static int s_nextId = 1;
        bool _hasFocus;
        ViewPropertyAnimator _animator;

        public View(Context context) => Context = context;
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Android.App.Application.Context.Resources;
        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public View RootView => Parent is View p ? p.RootView : this;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public IBinder WindowToken => null;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Hovered { get; set; }
        public bool Activated { get; set; }
        public bool HasFocus => _hasFocus;
        public float Alpha { get; set; } = 1f;
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float Elevation { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Drawable Background { get; set; }
        public ColorStateList BackgroundTintList { get; set; }
        public ViewOutlineProvider OutlineProvider { get; set; }
        public OverScrollMode OverScrollMode { get; set; }

        public static int GenerateViewId() => s_nextId++;
        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);
        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public void SetBackgroundColor(Color color) { var d = new GradientDrawable(); d.SetColor(color); Background = d; }
        public ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);
        public void ClearAnimation() { }
        public void Invalidate() { }
        public virtual void Draw(Canvas canvas) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public void GetDrawingRect(Rect outRect) => outRect.Set(0, 0, Width, Height);
        public void GetLocationOnScreen(int[] outLocation) { outLocation[0] = 0; outLocation[1] = 0; }
        public void GetWindowVisibleDisplayFrame(Rect outRect) => outRect.Set(0, 0, RootView.Width, RootView.Height);
        public bool RequestFocus() { SetFocus(true); return true; }
        public virtual void ClearFocus() => SetFocus(false);
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }

        void SetFocus(bool focus)
        {
            if (_hasFocus == focus) return;
            _hasFocus = focus;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focus));
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LayoutChangeEventArgs : EventArgs { }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public void AddView(View child) => AddView(child, -1);
        public void AddView(View child, int index)
        {
            _children.Insert(index < 0 ? _children.Count : index, child);
            child.Parent = this;
        }
        public void RemoveView(View child) { if (_children.Remove(child)) child.Parent = null; }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children)
                if (child.FindViewById(id) is View found) return found;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int TopMargin { get; set; }
        }
    }

    // No layout files here: an inflated layout is an empty frame, attached to the root when asked.
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;
        LayoutInflater(Context context) => _context = context;
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new Android.Widget.FrameLayout(_context);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
    }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        public abstract void GetOutline(View view, Outline outline);
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View _view;
        internal ViewPropertyAnimator(View view) => _view = view;
        public ViewPropertyAnimator Alpha(float value) { _view.Alpha = value; return this; }
        public ViewPropertyAnimator ScaleX(float value) { _view.ScaleX = value; return this; }
        public ViewPropertyAnimator ScaleY(float value) { _view.ScaleY = value; return this; }
        public ViewPropertyAnimator ScaleXBy(float value) { _view.ScaleX += value; return this; }
        public ViewPropertyAnimator ScaleYBy(float value) { _view.ScaleY += value; return this; }
        public ViewPropertyAnimator TranslationX(float value) { _view.TranslationX = value; return this; }
        public ViewPropertyAnimator TranslationY(float value) { _view.TranslationY = value; return this; }
        public ViewPropertyAnimator SetInterpolator(ITimeInterpolator interpolator) => this;
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetStartDelay(long delay) => this;
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { runnable?.Run(); return this; }
        public void Start() { }
    }

    public class WindowInsets : Java.Lang.Object
    {
        public Insets GetInsetsIgnoringVisibility(int typeMask) => new Insets();
        public static class Type { public static int SystemBars() => 0x207; }
    }

    public class WindowMetrics : Java.Lang.Object
    {
        public WindowMetrics() => Bounds.Set(0, 0, 1080, 1920);
        public Rect Bounds { get; } = new Rect();
        public WindowInsets WindowInsets { get; } = new WindowInsets();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics) { }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
        WindowMetrics CurrentWindowMetrics { get; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetEnabled(bool enabled);
    }

    public interface IMenu { IMenuItem GetItem(int index); }
}

namespace Android.Views.Animations
{
    public interface IInterpolator : ITimeInterpolator { }
    public class LinearInterpolator : Java.Lang.Object, IInterpolator { }
    public class AccelerateInterpolator : Java.Lang.Object, IInterpolator { }
    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator { }
    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public DecelerateInterpolator() { }
        public DecelerateInterpolator(float factor) { }
    }

    public class Animation : Java.Lang.Object { }
    public static class AnimationUtils { public static Animation LoadAnimation(Context context, int id) => new Animation(); }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
    [Flags] public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Animation
{
    public interface ITimeInterpolator { }
    public interface ITypeEvaluator { }
    public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator { }
    public enum ValueAnimatorRepeatMode { Restart = 1, Reverse = 2 }

    public abstract class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationEnd;
        public event EventHandler AnimationCancel;
        public abstract void Start();
        public virtual void Cancel() => AnimationCancel?.Invoke(this, EventArgs.Empty);
        protected void RaiseEnd() => AnimationEnd?.Invoke(this, EventArgs.Empty);
    }

    // Runs to its last value at once: one Update with that value, then AnimationEnd unless it repeats forever.
    public class ValueAnimator : Animator
    {
        public const int Infinite = -1;
        readonly object[] _values;
        ValueAnimator(object[] values) => _values = values;

        public event EventHandler<AnimatorUpdateEventArgs> Update;
        public int RepeatCount { get; set; }
        public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;
        public long Duration { get; private set; } = 300;
        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator(Array.ConvertAll(values, v => (object)v));
        public static ValueAnimator OfArgb(params int[] values) => new ValueAnimator(Array.ConvertAll(values, v => (object)v));
        public static ValueAnimator OfObject(ITypeEvaluator evaluator, params object[] values) => new ValueAnimator(values);
        public ValueAnimator SetDuration(long duration) { Duration = duration; return this; }
        public void SetInterpolator(ITimeInterpolator interpolator) { }

        public override void Start()
        {
            AnimatedValue = Java.Lang.Object.Box(_values[_values.Length - 1]);
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
            if (RepeatCount != Infinite) RaiseEnd();
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) => Animation = animation;
            public ValueAnimator Animation { get; }
        }
    }
}
