using System.Collections;

namespace UnityEngine.CrashLog
{
    /// <summary>
    /// A coroutine that can be started, paused and stopped, and is advanced through MoveNext.
    /// A coroutine handle that can itself be enumerated and whose run state can be controlled.
    /// </summary>
    public interface ICoroutine : IEnumerator
    {
        void Start();
        void Pause();
        void Stop();

        CoroutineState getState();
    }
}
