// Stand-in for MvvmCross core statics and base types (Mvx, MvxSingleton, main-thread dispatch, value event args).
using System;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;

namespace MvvmCross
{
    // The linker hint attribute: nothing is trimmed here.
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider => MvxSingleton<IMvxIoCProvider>.Instance ?? MvxIoCProvider.Initialize();
    }
}

namespace MvvmCross.Base
{
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        public static TInterface Instance { get; private set; }

        protected MvxSingleton() => Instance = this as TInterface;
    }

    // There is no UI thread here: work for the main thread runs inline on the caller's thread.
    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action) => action();

        protected Task InvokeOnMainThreadAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        // forceInvoke changes nothing here: the action always runs at once.
        protected Task InvokeOnMainThreadAsync(Func<Task> action, bool forceInvoke = false) => action();
    }

    public static class MvxDisposableExtensions
    {
        public static void DisposeIfDisposable(this object thing) => (thing as IDisposable)?.Dispose();
    }

    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value) => Value = value;
        public T Value { get; }
    }
}
