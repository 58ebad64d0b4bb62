using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.CrashLog {
    public enum CoroutineState
    {
        Stopped = 0,
        Running = 1,
        Paused = 2
    }

    /// <summary>
    /// A coroutine handle that can itself be enumerated and whose run state can be controlled.
    /// </summary>
    public interface ICoroutine : IEnumerator
    {
        CoroutineState getState();
        void Start();
        void Pause();
        void Stop();
    }

    public interface ICoroutineManager
    {
        List<ICoroutine> coroutines { get; }

        ICoroutine StartCoroutine (IEnumerator task);

        /// <summary>
        /// Returns object so callers can yield the result without depending on Unity's types.
        /// </summary>
        object newWaitForSeconds(long timeout);
    }
}
