/*
 * Dispatches in-process events through the shared Instance to handlers keyed by the event's exact
 * compile-time type.
 */
using System;
using System.Collections.Generic;

namespace Raldatro.Framework.ToolKit.Event
{
    /// <summary>
    /// 进程内事件总线
    /// </summary>
    public class EventBus
    {
        public static readonly EventBus Instance = new EventBus();

        private readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();

        public void Subscribe<T>(Action<T> handler)
        {
            lock (handlers)
            {
                List<Delegate> list;
                if (!handlers.TryGetValue(typeof(T), out list)) handlers[typeof(T)] = list = new List<Delegate>();
                list.Add(handler);
            }
        }

        public void Publish<T>(T eventData)
        {
            List<Delegate> list;
            lock (handlers)
            {
                if (!handlers.TryGetValue(typeof(T), out list)) return;
                // The copy lets handlers run outside the lock, so a handler may subscribe during
                // Publish without deadlock and without changing the list being walked.
                list = new List<Delegate>(list);
            }
            // A throwing handler stops the rest, and its exception reaches the publisher. A
            // subscriber to a base type is not called for a derived T.
            foreach (Action<T> handler in list) handler(eventData);
        }
    }
}
