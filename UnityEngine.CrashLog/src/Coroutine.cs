/*
 * Wraps an IEnumerator task in a Stopped, Running and Paused state machine that its
 * CoroutineManager tracks. Starting from Stopped registers the instance through onStarted, and
 * stopping, whether by Stop or by the task running out in MoveNext, unregisters it through
 * onStopped. Pausing keeps it registered but freezes the task, and resuming from Paused does not
 * register it again.
 */
using System;
using System.Collections;

namespace UnityEngine.CrashLog
{
    internal class Coroutine : ICoroutine
    {
        internal CoroutineManager m_CoroutineManager;
        internal IEnumerator m_Task;
        internal CoroutineState m_State;

        /// <summary>
        /// Forwards whatever the task last yielded, such as a WaitForSeconds or WWW object,
        /// unchanged.
        /// </summary>
        public virtual object Current { get { return this.m_Task.Current; } }
        public Coroutine(CoroutineManager coroutineManager, IEnumerator task)
        {
            this.m_CoroutineManager = coroutineManager;
            this.m_Task = task;
            // New coroutines begin Stopped so that the first Start call registers them with the
            // manager.
            this.m_State = CoroutineState.Stopped;
        }
        public virtual void Start()
        {
            if (this.m_State == CoroutineState.Stopped)
            {
                this.m_State = CoroutineState.Running;
                this.m_CoroutineManager.onStarted(this);
            }
            else if (this.m_State == CoroutineState.Paused)
            {
                this.m_State = CoroutineState.Running;
            }
        }
        public virtual void Pause()
        {
            if (this.m_State == CoroutineState.Running)
            {
                this.m_State = CoroutineState.Paused;
            }
        }
        public virtual void Stop()
        {
            // Stop on an already stopped coroutine does nothing, so onStopped runs once per run.
            if (this.m_State == CoroutineState.Running || this.m_State == CoroutineState.Paused)
            {
                this.m_State = CoroutineState.Stopped;
                this.m_CoroutineManager.onStopped(this);
            }
        }
        public virtual CoroutineState getState()
        {
            return this.m_State;
        }
        /// <summary>
        /// While paused it returns true without advancing, so it stays alive. Stopped ends it, and a
        /// task that has finished stops it, which unregisters it from the manager.
        /// </summary>
        public virtual bool MoveNext()
        {
            switch (this.m_State)
            {
                case CoroutineState.Stopped:
                    {
                        return false;
                    }
                case CoroutineState.Running:
                    {
                        if (this.m_Task.MoveNext()) return true;
                        Stop();
                        return false;
                    }
                case CoroutineState.Paused:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }
        public virtual void Reset()
        {
            // Rewinding is refused; a stopped coroutine that is started again continues the same
            // task where it left off.
            throw new NotSupportedException();
        }
    }
}
