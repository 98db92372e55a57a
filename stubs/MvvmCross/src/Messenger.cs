// Stand-in for the MvvmCross Messenger plugin (MvvmCross.Plugin.Messenger): publish/subscribe of messages by type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Logging;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender) => Sender = sender;
        public object Sender { get; }
    }

    // Disposing the token ends the subscription; so does dropping it, as the hub only holds it weakly.
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action<MvxSubscriptionToken> _unsubscribe;

        internal MvxSubscriptionToken(Type messageType, Action<object> deliver, Action<MvxSubscriptionToken> unsubscribe)
        {
            MessageType = messageType;
            Deliver = deliver;
            _unsubscribe = unsubscribe;
        }

        internal Type MessageType { get; }
        internal Action<object> Deliver { get; }
        public void Dispose() => _unsubscribe(this);
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<WeakReference<MvxSubscriptionToken>>> _subscriptions = new();
        private readonly ILogger _log = MvxLogHost.GetLog("MvxPlugin.Messenger");

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliver)
        {
            var token = new MvxSubscriptionToken(typeof(TMessage), m => deliver((TMessage)m), Remove);
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                    _subscriptions[typeof(TMessage)] = list = new();
                list.Add(new WeakReference<MvxSubscriptionToken>(token));
            }
            return token;
        }

        private void Remove(MvxSubscriptionToken token)
        {
            lock (_subscriptions)
                if (_subscriptions.TryGetValue(token.MessageType, out var list))
                    list.RemoveAll(w => !w.TryGetTarget(out var t) || t == token);
        }

        // Delivered on the publishing thread.
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add(deliveryAction);

        // The main thread is the caller's thread here, so delivery is inline as well.
        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add(deliveryAction);

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add<TMessage>(m => Task.Run(() => deliveryAction(m)));

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            if (token != null) Remove(token);
        }

        // Goes to the live subscribers of the message's own type; dropped subscriptions are purged on the way.
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<MvxSubscriptionToken> targets;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(message.GetType(), out var list)) list = new();
                list.RemoveAll(w => !w.TryGetTarget(out _));
                targets = list.Select(w => w.TryGetTarget(out var t) ? t : null).Where(t => t != null).ToList();
            }
            if (targets.Count == 0) _log?.LogTrace("Nothing registered for messages of type {Type}", message.GetType().Name);
            foreach (var token in targets) token.Deliver(message);
        }
    }
}
