// Stand-in for Mono.Android's runtime, OS, content, net, util and manifest types: values held in memory, no device.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class RegisterAttribute : Attribute { public RegisterAttribute(string name) => Name = name; public string Name { get; } }
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef = 8 }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, LollipopMr1 = 22, R = 30, Tiramisu = 33 }
    public static class Build { public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu; } }
    public interface IBinder { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => _values.TryGetValue(key, out var v) ? (bool)v : defaultValue;
        public int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) ? (int)v : defaultValue;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _value;
        Uri(string value) => _value = value;
        public static Uri Parse(string value) => new Uri(value);
        public string Path => System.Uri.TryCreate(_value, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : _value;
        public override string ToString() => _value;
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public float GetDimension(int id) => 0f;
        public int GetInteger(int id) => 0;
        public string GetString(int id) => string.Empty;
    }

    public class TypedArray : Java.Lang.Object
    {
        public bool GetBoolean(int index, bool defValue) => defValue;
        public int GetInt(int index, int defValue) => defValue;
        public float GetFloat(int index, float defValue) => defValue;
        public string GetString(int index) => null;
        public Android.Graphics.Drawables.Drawable GetDrawable(int index) => null;
        public void Recycle() { }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public int DefaultColor { get; private set; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList { DefaultColor = color };
    }
}

namespace Android.Content
{
    [Flags] public enum ActivityFlags { LaunchedFromHistory = 0x100000 }

    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public virtual Resources Resources { get; } = new Resources();
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? new InputMethodManager() : null;
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray();
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext) { }
    }

    // Opens content from a file path or file:// URI, the only content this machine has.
    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public ActivityFlags Flags { get; set; }
        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { _extras[name] = value; return this; }
        public bool HasExtra(string name) => _extras.ContainsKey(name);
        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v?.ToString() : null;
        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }
    public enum ComplexUnitType { Px, Dip, Sp }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
            => unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }
}
