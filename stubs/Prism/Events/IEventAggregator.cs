// Stands in for Prism.Core's IEventAggregator and EventAggregator: one instance of each event
// type, shared by publishers and subscribers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    /// <summary>Hands out the single instance of each event type.</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// The event aggregator. Events it hands out call UIThread subscribers through the
    /// synchronization context current when the aggregator was made.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    var newEvent = new TEventType { SynchronizationContext = syncContext };
                    events[typeof(TEventType)] = newEvent;
                    return newEvent;
                }

                return (TEventType)existing;
            }
        }
    }
}
