/*
 * Declares coroutine states and the contract for starting coroutines, tracking them and producing
 * wait objects.
 */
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

    public interface ICoroutineManager
    {
        List<ICoroutine> coroutines { get; }

        ICoroutine StartCoroutine (IEnumerator task);

        /// <summary>
        /// Returns a yield object; the Unity implementation caches one per timeout.
        /// </summary>
        object newWaitForSeconds(long timeout);
    }
}
