// Stand-in for the AndroidX, Google Material and Plugin.CurrentActivity bindings SolsaVel.Droid calls: compat helpers answer
// from the stand-in host (every permission granted, colours and drawables blank), layouts and recycler views hold state.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => 0;
        public static Drawable GetDrawable(Context context, int id) => new GradientDrawable();
        public static ColorStateList GetColorStateList(Context context, int id) => new ColorStateList();
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat { public static void SetElevation(Android.Views.View view, float elevation) => view.Elevation = elevation; }
}

namespace AndroidX.Core.Widget
{
    public static class TextViewCompat { public static void SetTextAppearance(TextView textView, int resId) { } }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity { }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; set; }
        public Context Context => Activity;
        public Resources Resources => (Context ?? Application.Context).Resources;
        public View View { get; set; }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroyView() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatDelegate : Java.Lang.Object
    {
        public const int ModeNightFollowSystem = -1, ModeNightNo = 1, ModeNightYes = 2;
        public int LocalNightMode { get; private set; } = ModeNightFollowSystem;
        public void SetLocalNightMode(int mode) => LocalNightMode = mode;
    }

    public class AppCompatActivity : FragmentActivity
    {
        public AppCompatDelegate Delegate { get; } = new AppCompatDelegate();
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context context, Android.Views.View anchor) { }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public IMenu Menu { get; } = new MenuStandIn();
        public int MenuRes { get; private set; }
        public void Inflate(int menuRes) => MenuRes = menuRes;
        public void Show() { }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item) => Item = item;
            public IMenuItem Item { get; }
        }

        // Menu XML is not read here: items are made as they are asked for, by position.
        class MenuStandIn : IMenu
        {
            readonly List<IMenuItem> _items = new List<IMenuItem>();
            public IMenuItem GetItem(int index)
            {
                while (_items.Count <= index) _items.Add(new Item());
                return _items[index];
            }
        }

        class Item : IMenuItem
        {
            public int ItemId { get; set; }
            public bool Enabled { get; private set; } = true;
            public IMenuItem SetEnabled(bool enabled) { Enabled = enabled; return this; }
        }
    }
}

// Present so SolsaVel.Droid's `using AndroidX.AppCompat.View;` resolves; SolsaVel.Droid calls nothing in it.
namespace AndroidX.AppCompat.View { public class ContextThemeWrapper : ContextWrapper { public ContextThemeWrapper(Context baseContext) : base(baseContext) { } } }

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public const int Horizontal = 0, Vertical = 1;
            public LayoutParams(int width, int height) : base(width, height) { }
            public float GuidePercent { get; set; }
            public int Orientation { get; set; }
            public int TopToBottom { get; set; }
            public int LeftToLeft { get; set; }
            public int RightToRight { get; set; }
        }
    }

    public class Guideline : View { public Guideline(Context context) : base(context) { } }

    public class ConstraintSet : Java.Lang.Object
    {
        public int LayoutId { get; private set; }
        public void Clone(Context context, int constraintLayoutId) => LayoutId = constraintLayoutId;
        public void ApplyTo(ConstraintLayout constraintLayout) { }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int Horizontal = 0, Vertical = 1;
        Adapter _adapter;
        LayoutManager _layoutManager;
        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context) { }

        public Adapter GetAdapter() => _adapter;
        public virtual void SetAdapter(Adapter adapter) => _adapter = adapter;
        public LayoutManager GetLayoutManager() => _layoutManager;
        public void SetLayoutManager(LayoutManager layout) { _layoutManager = layout; if (layout != null) layout.Owner = this; }
        public void SetItemAnimator(ItemAnimator animator) { }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public void NotifyDataSetChanged() { }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) => ItemView = itemView;
            public View ItemView { get; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner;
            public int ChildCount => Owner?.ChildCount ?? 0;
            public View GetChildAt(int index) => Owner?.GetChildAt(index);
            public virtual bool SupportsPredictiveItemAnimations() => false;
            public virtual int ScrollVerticallyBy(int dy, Recycler recycler, State state) => 0;
            public virtual int ScrollHorizontallyBy(int dx, Recycler recycler, State state) => 0;
        }

        public class Recycler : Java.Lang.Object { }
        public class State : Java.Lang.Object { }
        public class ItemAnimator : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) : this(context, RecyclerView.Vertical, false) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) => Orientation = orientation;
        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        public int Orientation { get; set; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) => SpanCount = spanCount;
        public int SpanCount { get; set; }
        public abstract class SpanSizeLookup : Java.Lang.Object { public abstract int GetSpanSize(int position); }
    }
}

namespace AndroidX.Transitions
{
    public class Transition : Java.Lang.Object
    {
        public long Duration { get; private set; }
        public Transition SetDuration(long duration) { Duration = duration; return this; }
        public Transition SetInterpolator(Android.Animation.ITimeInterpolator interpolator) => this;
    }

    public class ChangeBounds : Transition { }
    public static class TransitionManager { public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition) { } }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton { public FloatingActionButton(Context context) : base(context) { } }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity { Activity Activity { get; set; } }

    public static class CrossCurrentActivity
    {
        class Holder : ICurrentActivity { public Activity Activity { get; set; } }
        public static ICurrentActivity Current { get; } = new Holder();
    }
}
