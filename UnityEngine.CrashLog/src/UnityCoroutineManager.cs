/*
 * Runs coroutines through Unity on a hidden, persistent GameObject whose empty MonoBehaviour is
 * the host. StartCoroutine takes the handle produced by the base CoroutineManager and hands it to
 * that host. WaitForSeconds objects are cached per timeout, so repeated waits reuse one instance.
 */
using System.Collections;

using System.Collections.Generic;

namespace UnityEngine.CrashLog {

    public class UnityCoroutineManager : CoroutineManager
    {
        private GameObject m_GameObject;
        private MonoBehaviour m_CoroutineHost;
        private Dictionary<long,WaitForSeconds> m_PooledWaitForSeconds;

        public UnityCoroutineManager ()
        {
            m_GameObject = new GameObject("Unity CloudRegistration Coroutine Host");
            // HideAndDontSave keeps the host out of the hierarchy and out of saved scenes.
            // DontDestroyOnLoad keeps it alive across scene loads, so running coroutines are not
            // cut off.
            m_GameObject.hideFlags = HideFlags.HideAndDontSave;
            m_CoroutineHost = m_GameObject.AddComponent<Handler>();
            Object.DontDestroyOnLoad(m_GameObject);
            m_PooledWaitForSeconds = new Dictionary<long, WaitForSeconds>();
        }

        public override object newWaitForSeconds(long timeout)
        {
            WaitForSeconds wfs;
            // The cache is keyed by timeout in seconds. The first call for a timeout creates and
            // stores the instance, and later calls return that same object.
            if (m_PooledWaitForSeconds.TryGetValue(timeout, out wfs))
            {
                return wfs;
            } 

            // The long converts implicitly to the float seconds that WaitForSeconds takes.
            wfs = new WaitForSeconds(timeout);
            m_PooledWaitForSeconds.Add(timeout, wfs);
            return wfs;
        }

        public override ICoroutine StartCoroutine(IEnumerator task)
        {
            // The base class records the coroutine, and Unity drives it through the tracked handle,
            // which unregisters it once the task ends. Without a host, the handle is still returned.
            var t = base.StartCoroutine(task);
            if (m_CoroutineHost != null)
            {
                m_CoroutineHost.StartCoroutine(t);
            }
            return t;
        }

        public override void onStopped(ICoroutine coroutine)
        {
            base.onStopped(coroutine);
        }

        /// <summary>
        /// This empty component exists only to own the coroutines started through
        /// MonoBehaviour.StartCoroutine.
        /// </summary>
        private class Handler : MonoBehaviour
        {
        }
    }
}
