// Part of the Unity engine stand-in: UnityEngine.Events.UnityEvent<T0>, a list of one-argument listeners that Invoke calls in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }
        public void RemoveAllListeners() { m_Listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (var listener in m_Listeners.ToArray()) listener(arg0);
        }
    }
}
