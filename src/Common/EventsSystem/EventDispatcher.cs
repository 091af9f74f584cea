/*
 * Routes events by key. Listeners are stored per key as plain delegates, so handlers with and
 * without an argument share one list. Broadcast walks a copy of that list and calls only the
 * handlers whose delegate type fits the call: Action for no argument, or Action<T> for the given
 * T. Handlers of other types are skipped without an error. Keys are matched with the dictionary's
 * default equality for TEvent.
 */
using System;
using System.Collections.Generic;

namespace Common.EventsSystem
{
    public sealed class EventDispatcher<TEvent>
    {
        /// <summary>
        /// A key's list is created on the first add and kept even after its last handler is
        /// removed.
        /// </summary>
        private readonly Dictionary<TEvent, List<Delegate>> listeners = new Dictionary<TEvent, List<Delegate>>();

        public void AddListener(TEvent eventType, Action handler)
        {
            Add(eventType, handler);
        }

        public void AddListener<T>(TEvent eventType, Action<T> handler)
        {
            Add(eventType, handler);
        }

        public void RemoveListener(TEvent eventType, Action handler)
        {
            Remove(eventType, handler);
        }

        public void RemoveListener<T>(TEvent eventType, Action<T> handler)
        {
            Remove(eventType, handler);
        }

        /// <summary>
        /// Calls the untyped listeners of the event.
        /// </summary>
        public void Broadcast(TEvent eventType)
        {
            foreach (var handler in Snapshot(eventType))
            {
                (handler as Action)?.Invoke();
            }
        }

        /// <summary>
        /// Calls the listeners of the event that take a T.
        /// </summary>
        public void Broadcast<T>(TEvent eventType, T arg)
        {
            // The type check follows delegate variance. A handler added as Action<object> also
            // receives Broadcast<string>. A handler added as Action<int> is skipped by
            // Broadcast<long>, because the as cast returns null.
            foreach (var handler in Snapshot(eventType))
            {
                (handler as Action<T>)?.Invoke(arg);
            }
        }

        private void Add(TEvent eventType, Delegate handler)
        {
            List<Delegate> handlers;
            if (!listeners.TryGetValue(eventType, out handlers))
            {
                handlers = new List<Delegate>();
                listeners.Add(eventType, handlers);
            }

            // Duplicates are allowed: a handler added twice is called twice per broadcast.
            handlers.Add(handler);
        }

        private void Remove(TEvent eventType, Delegate handler)
        {
            List<Delegate> handlers;
            if (listeners.TryGetValue(eventType, out handlers))
            {
                // List.Remove drops only the first equal delegate, so each call removes one
                // duplicate; delegates are equal when they have the same target and method.
                handlers.Remove(handler);
            }
        }

        /// <summary>
        /// A copy, so a listener may remove itself while the event is broadcast.
        /// </summary>
        private List<Delegate> Snapshot(TEvent eventType)
        {
            List<Delegate> handlers;
            return listeners.TryGetValue(eventType, out handlers) ? new List<Delegate>(handlers) : new List<Delegate>();
        }
    }
}
