/*
 * Hands out one shared instance of each event type.
 */
using System;
using System.Collections.Generic;

namespace GARRADEX.NeoCrossCutter
{
    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// One instance per event type, created the first time it is requested.
        /// </summary>
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public T GetEvent<T>() where T : EventBase, new()
        {
            // The lock makes the check and the create one step, so two threads asking for the same
            // type get one instance and share its subscribers.
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(T), out existing))
                {
                    existing = new T();
                    events[typeof(T)] = existing;
                }
                return (T)existing;
            }
        }
    }
}
