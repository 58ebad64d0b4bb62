/*
 * Base manager that keeps the list of registered coroutines: StartCoroutine wraps a task in a
 * Coroutine and starts it, which adds it through onStarted, and onStopped removes it when it
 * stops. Subclasses supply newWaitForSeconds.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.CrashLog
{
    public abstract class CoroutineManager : ICoroutineManager
    {
        protected List<ICoroutine> m_Coroutines;
        public virtual List<ICoroutine> coroutines
        {
            get
            {
                // Returns the live list itself, so callers see later additions and removals.
                return this.m_Coroutines;
            }
        }
        public CoroutineManager()
        {
            this.m_Coroutines = new List<ICoroutine>();
        }
        public virtual ICoroutine StartCoroutine(IEnumerator task)
        {
            ICoroutine coroutine = new Coroutine(this, task);
            coroutine.Start();
            return coroutine;
        }
        public virtual void onStarted(ICoroutine coroutine)
        {
            this.m_Coroutines.Add(coroutine);
        }
        public virtual void onStopped(ICoroutine coroutine)
        {
            this.m_Coroutines.Remove(coroutine);
        }
        public abstract object newWaitForSeconds(long timeout);
    }
}
