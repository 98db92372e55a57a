// Stand-in for Android.App: the application (its static Context), activities with their lifecycle hooks, and manifest attributes.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : ContextWrapper
    {
        static Context s_context;
        public Application() : base(null) => s_context = this;
        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }
        public static Context Context => s_context ??= new Context();
        public virtual void OnCreate() { }
    }

    public class Activity : ContextWrapper
    {
        public Activity() : base(Application.Context) { }
        public Intent Intent { get; set; }
        public IWindowManager WindowManager { get; } = new WindowManagerStandIn();
        public Result ResultCode { get; private set; }
        public Intent ResultData { get; private set; }
        public bool IsFinishing { get; private set; }
        protected View ContentView { get; private set; }

        public virtual void SetContentView(int layoutResId) => ContentView = LayoutInflater.From(this).Inflate(layoutResId, null);
        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void Finish() => IsFinishing = true;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnBackPressed() => Finish();

        class WindowManagerStandIn : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
            public WindowMetrics CurrentWindowMetrics => new WindowMetrics();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
        public string DataHost { get; set; }
        public string[] DataPathPatterns { get; set; }
    }
}
