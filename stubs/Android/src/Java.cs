// Stand-in for the Java.* bindings of Mono.Android: the base object (boxing values such as animated values), Runnable, Exception.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        internal object Value;
        public void Dispose() { }
        internal static Object Box(object value) => new Object { Value = value };
        public static explicit operator int(Object o) => Convert.ToInt32(o.Value);
        public static explicit operator float(Object o) => Convert.ToSingle(o.Value);
        public static explicit operator double(Object o) => Convert.ToDouble(o.Value);
        public override string ToString() => Value?.ToString() ?? base.ToString();
    }

    public interface IRunnable { void Run(); }

    public class Runnable : Object, IRunnable
    {
        readonly Action _action;
        public Runnable(Action action) => _action = action;
        public void Run() => _action?.Invoke();
    }

    public class Exception : System.Exception { }
}

// Present so SolsaVel.Droid's `using Java.Util;` / `using Java.Interop;` lines resolve; SolsaVel.Droid calls nothing in them.
namespace Java.Util { public class Locale : Java.Lang.Object { } }
namespace Java.Interop { [AttributeUsage(AttributeTargets.Method)] public class ExportAttribute : Attribute { } }
