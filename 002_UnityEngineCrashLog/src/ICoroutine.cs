using System.Collections;

namespace UnityEngine.CrashLog
{
    /// <summary>
    /// A coroutine that can be started, paused and stopped, and is advanced through MoveNext.
    /// </summary>
    public interface ICoroutine : IEnumerator
    {
        void Start();
        void Pause();
        void Stop();

        CoroutineState getState();
    }
}
