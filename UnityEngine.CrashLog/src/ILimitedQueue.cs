/*
 * Contract for a FIFO queue with a settable capacity, a Strict flag and bulk draining through
 * DequeueAll.
 */
using System.Collections.Generic;

namespace UnityEngine.CrashLog
{
    internal interface ILimitedQueue<T>
    {
        uint Limit { get; set; }
        bool Strict { get; set; }
        bool IsFull { get; }
        int Count { get; }

        void Enqueue(T t);
        T Peek();
        T Dequeue();
        IEnumerable<T> DequeueAll();
    }
}
