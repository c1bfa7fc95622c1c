/*
 * Typed publishers for events with zero, one, two or three arguments, all keeping their listeners
 * in the base class's list; each FireEvent walks a copy of that list taken by Snapshot.
 */
using System.Collections.Generic;

namespace Storybook
{
    /// <summary>
    /// Keeps the listeners of one event and calls each of them, in the order they were added, when
    /// the event fires. A listener may remove itself or others while the event is firing.
    /// </summary>
    public class EventPublisherBase<TListener> where TListener : class
    {
        protected readonly List<TListener> m_listeners;

        /// <summary>
        /// Capacity only presizes the list; more listeners than that can still be added.
        /// </summary>
        public EventPublisherBase(int capacity)
        {
            m_listeners = new List<TListener>(capacity);
        }

        /// <summary>
        /// A null listener is ignored; adding the same listener twice makes it run twice per fire.
        /// </summary>
        public void AddListenerMethod(TListener listener)
        {
            if (listener != null)
            {
                m_listeners.Add(listener);
            }
        }

        /// <summary>
        /// Only the first matching entry is removed, so a listener added twice must be removed
        /// twice.
        /// </summary>
        public void RemoveListenerMethod(TListener listener)
        {
            if (listener != null)
            {
                m_listeners.Remove(listener);
            }
        }

        public bool ContainsListenerMethod(TListener listener)
        {
            return listener != null && m_listeners.Contains(listener);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        /// <summary>
        /// Listeners can change m_listeners during a fire without breaking the loop: one removed
        /// mid-fire still runs this time, and one added mid-fire runs from the next fire on.
        /// </summary>
        protected TListener[] Snapshot()
        {
            return m_listeners.ToArray();
        }
    }

    public class EventPublisher : EventPublisherBase<ListenerMethod>
    {
        public EventPublisher(int capacity) : base(capacity) { }

        public void FireEvent()
        {
            // A listener that throws keeps the later ones from running in this fire.
            foreach (ListenerMethod listener in Snapshot()) listener();
        }
    }

    public class EventPublisher<T> : EventPublisherBase<ListenerMethod<T>>
    {
        public EventPublisher(int capacity) : base(capacity) { }

        public void FireEvent(T arg)
        {
            foreach (ListenerMethod<T> listener in Snapshot()) listener(arg);
        }
    }

    public class EventPublisher<T1, T2> : EventPublisherBase<ListenerMethod<T1, T2>>
    {
        public EventPublisher(int capacity) : base(capacity) { }

        public void FireEvent(T1 arg1, T2 arg2)
        {
            foreach (ListenerMethod<T1, T2> listener in Snapshot()) listener(arg1, arg2);
        }
    }

    public class EventPublisher<T1, T2, T3> : EventPublisherBase<ListenerMethod<T1, T2, T3>>
    {
        public EventPublisher(int capacity) : base(capacity) { }

        public void FireEvent(T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (ListenerMethod<T1, T2, T3> listener in Snapshot()) listener(arg1, arg2, arg3);
        }
    }
}
