// Stand-in for Prism.Core's event aggregator (Prism is not served here): one shared event object
// per event type; subscribers are held weakly unless keepSubscriberReferenceAlive is set.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public class SubscriptionToken
    {
        internal SubscriptionToken() { }
    }

    /// <summary>Base of every event: keeps the subscriptions and calls the live ones on Publish.</summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        protected SubscriptionToken InternalSubscribe(Delegate action, bool keepSubscriberReferenceAlive)
        {
            var subscription = new Subscription(action, keepSubscriberReferenceAlive);
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.Token;
        }

        protected void InternalPublish(params object[] arguments)
        {
            List<Delegate> targets = new List<Delegate>();
            lock (_subscriptions)
            {
                // Subscribers whose target was collected drop out here.
                _subscriptions.RemoveAll(s => s.GetDelegate() == null);
                _subscriptions.ForEach(s => targets.Add(s.GetDelegate()));
            }
            foreach (var target in targets) target.DynamicInvoke(arguments);
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
        }

        private sealed class Subscription
        {
            private readonly Delegate _strong;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;
            public readonly SubscriptionToken Token = new SubscriptionToken();

            public Subscription(Delegate action, bool keepAlive)
            {
                // Static handlers and kept-alive ones are held strongly; the rest by a weak reference.
                if (keepAlive || action.Target == null) _strong = action;
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                    _delegateType = action.GetType();
                }
            }

            public Delegate GetDelegate()
            {
                if (_strong != null) return _strong;
                var target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive = false)
            => InternalSubscribe(action, keepSubscriberReferenceAlive);

        public void Publish() => InternalPublish();
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive = false)
            => InternalSubscribe(action, keepSubscriberReferenceAlive);

        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
