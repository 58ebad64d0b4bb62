/*
 * Wraps a Queue<T> with an optional capacity. A Limit of zero means unbounded. Otherwise Enqueue
 * silently drops items past the limit, or throws when Strict is set.
 */
using System;

using System.Collections.Generic;

namespace UnityEngine.CrashLog
{
    internal class LimitedQueue<T> : ILimitedQueue<T>
    {
        public uint Limit { get; set; }
        public bool Limited { get { return Limit > 0; } }
        /// <summary>
        /// With Limit 0 the queue is unbounded, so it is never full.
        /// </summary>
        public bool IsFull { get { return Limited && m_Queue.Count == Limit; } }
        public int Count { get { return m_Queue.Count; } }
        public bool Strict { get; set; }

        private readonly Queue<T> m_Queue = new Queue<T>();

        public LimitedQueue()
        {
            Strict = false;
            Limit = 0;
        }

        public LimitedQueue(bool strict, uint limit)
        {
            Strict = strict;
            Limit = limit;
        }

        /// <summary>
        /// Like Queue&lt;T&gt;, this throws InvalidOperationException when the queue is empty; the
        /// same holds for Dequeue.
        /// </summary>
        public T Peek()
        {
            return m_Queue.Peek();
        }

        public T Dequeue()
        {
            return m_Queue.Dequeue();
        }

        public IEnumerable<T> DequeueAll()
        {
            // Copies the items in FIFO order before clearing, so the returned array outlives the
            // clear. An empty queue yields an empty array.
            var results = m_Queue.ToArray();

            m_Queue.Clear();

            return results;
        }

        public void Enqueue(T t)
        {
            // Example: Limit 3 holding 3 items fails the count test and Limited is true, so the
            // item is dropped, or an exception is thrown if Strict. With Limit 0 every item is
            // enqueued.
            if (m_Queue.Count < Limit || !Limited)
            {
                m_Queue.Enqueue(t);
            }
            else
            {
                if (Strict)
                {
                    throw new Exception("Limited Queue attempted to exceed limit.");
                }
            }
        }
    }
}
