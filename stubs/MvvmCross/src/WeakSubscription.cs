// Stand-in for MvvmCross.WeakSubscription: property-changed subscriptions that end when disposed.
using System;
using System.ComponentModel;

namespace MvvmCross.WeakSubscription
{
    public static class MvxWeakSubscriptionExtensions
    {
        public static IDisposable WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            PropertyChangedEventHandler handler = (s, e) => eventHandler(s, e);
            source.PropertyChanged += handler;
            return new Unsubscriber(() => source.PropertyChanged -= handler);
        }

        private sealed class Unsubscriber : IDisposable
        {
            private Action _dispose;
            public Unsubscriber(Action dispose) => _dispose = dispose;
            public void Dispose() { _dispose?.Invoke(); _dispose = null; }
        }
    }
}
