// Stands in for Prism.Core's EventBase and PubSubEvent / PubSubEvent<TPayload>: events with
// subscribers held weakly unless asked otherwise, called on the thread the subscription names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    /// <summary>The base of every event: its subscriptions and how they are called.</summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        /// <summary>Where UIThread subscribers are called.</summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>Removes the subscription the token names.</summary>
        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Token.Equals(token));
            }
        }

        internal SubscriptionToken Subscribe(Delegate action, Delegate filter, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Prism's PubSubEvent throws InvalidOperationException when a UIThread subscription is
            // made while the event's SynchronizationContext is null; this stub falls back to the
            // subscriber's current context instead. With neither context, a UIThread subscriber is
            // called on the publisher's thread.
            var context = SynchronizationContext ?? SynchronizationContext.Current;
            var subscription = new Subscription(action, filter, threadOption, keepSubscriberReferenceAlive, context, new SubscriptionToken(Unsubscribe));
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        internal void Publish(object[] arguments)
        {
            List<Subscription> current;
            lock (subscriptions)
            {
                // Subscribers whose target has been collected are dropped here.
                subscriptions.RemoveAll(s => !s.IsAlive);
                current = subscriptions.ToList();
            }

            foreach (var subscription in current)
            {
                subscription.Invoke(arguments);
            }
        }

        private sealed class Subscription
        {
            private readonly DelegateReference action;
            private readonly DelegateReference filter;
            private readonly ThreadOption threadOption;
            private readonly SynchronizationContext context;

            public Subscription(Delegate action, Delegate filter, ThreadOption threadOption, bool keepAlive, SynchronizationContext context, SubscriptionToken token)
            {
                this.action = new DelegateReference(action, keepAlive);
                this.filter = filter == null ? null : new DelegateReference(filter, keepAlive);
                this.threadOption = threadOption;
                this.context = context;
                Token = token;
            }

            public SubscriptionToken Token { get; }

            public bool IsAlive => action.Target != null && (filter == null || filter.Target != null);

            public void Invoke(object[] arguments)
            {
                var target = action.Target;
                if (target == null)
                {
                    return;
                }

                if (filter != null)
                {
                    var predicate = filter.Target;
                    if (predicate == null || !(bool)predicate.DynamicInvoke(arguments))
                    {
                        return;
                    }
                }

                switch (threadOption)
                {
                    // When the publisher is already on the subscription's context, this stub calls
                    // a UIThread subscriber at once, before Publish returns; Prism always posts it
                    // to the context, so there the call runs later.
                    case ThreadOption.UIThread when context != null && context != SynchronizationContext.Current:
                        context.Post(_ => Call(target, arguments), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => Call(target, arguments));
                        break;
                    default:
                        Call(target, arguments);
                        break;
                }
            }

            private static void Call(Delegate target, object[] arguments)
            {
                try
                {
                    target.DynamicInvoke(arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>
        /// Holds a delegate strongly, or only its method and a weak reference to its target.
        /// </summary>
        private sealed class DelegateReference
        {
            private readonly Delegate strong;
            private readonly WeakReference weakTarget;
            private readonly MethodInfo method;
            private readonly Type delegateType;

            public DelegateReference(Delegate @delegate, bool keepAlive)
            {
                if (keepAlive || @delegate.Target == null)
                {
                    strong = @delegate;
                }
                else
                {
                    weakTarget = new WeakReference(@delegate.Target);
                    method = @delegate.Method;
                    delegateType = @delegate.GetType();
                }
            }

            public Delegate Target
            {
                get
                {
                    if (strong != null)
                    {
                        return strong;
                    }

                    var target = weakTarget.Target;
                    return target == null ? null : Delegate.CreateDelegate(delegateType, target, method);
                }
            }
        }
    }

    /// <summary>An event without payload.</summary>
    public class PubSubEvent : EventBase
    {
        /// <summary>Subscribes on the publisher's thread; the subscriber is held weakly.</summary>
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

        /// <summary>Subscribes on the given thread; the subscriber is held weakly.</summary>
        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption)
            => Subscribe(action, null, threadOption, false);

        public virtual void Publish() => Publish(Array.Empty<object>());
    }

    /// <summary>An event with a payload of type <typeparamref name="TPayload"/>.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>Subscribes on the publisher's thread; the subscriber is held weakly.</summary>
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        /// <summary>Subscribes on the given thread; the subscriber is held weakly.</summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
            => Subscribe(action, null, threadOption, false);

        public virtual void Publish(TPayload payload) => Publish(new object[] { payload });
    }
}
