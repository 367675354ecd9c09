// Stand-in for the host framework's LazyInitEventSubscriberList: the subscribers of an event with custom add and remove.
using System;

namespace NationalInstruments.Core
{
    public sealed class LazyInitEventSubscriberList<T> where T : EventArgs
    {
        /// <summary>All subscribers as one handler; null when there are none.</summary>
        public EventHandler<T> EventHandler { get; private set; }

        public bool HasAnySubscribers => EventHandler != null;

        public void AddSubscriber(EventHandler<T> handler)
        {
            EventHandler += handler;
        }

        public void RemoveSubscriber(EventHandler<T> handler)
        {
            EventHandler -= handler;
        }
    }
}
