// Part of the Unity engine stand-in: the animation events of UnityEngine.Animator. A clip's events
// are not written anywhere, so the scene set-up registers them: AddEvent(state, time, function)
// sends the message `function` to the components of the animator's object once the state has played
// `time` seconds (at speed). The state is the trigger or Play name that entered it; "" is the entry
// state, which starts again each time the animator is enabled.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class Animator
    {
        struct ClipEvent
        {
            public string State;
            public float Time;
            public string Function;
        }

        List<ClipEvent> m_Events = new List<ClipEvent>();
        string m_State = "";
        string m_RaisedState = "";
        float m_RaisedUpTo = -1f;

        /// <summary>Registers an animation event of the clip that the state plays.</summary>
        public void AddEvent(string state, float time, string function)
        {
            m_Events.Add(new ClipEvent { State = state ?? "", Time = time, Function = function });
        }

        void OnEnable()
        {
            m_State = "";
            m_StateTime = 0f;
            m_RaisedUpTo = -1f;
        }

        void LateUpdate()
        {
            if (m_State != m_RaisedState || m_StateTime < m_RaisedUpTo) m_RaisedUpTo = -1f;
            var from = m_RaisedUpTo;
            var state = m_RaisedState = m_State;
            m_RaisedUpTo = m_StateTime;
            foreach (var e in m_Events.ToArray())
                if (e.State == state && e.Time > from && e.Time <= m_StateTime) Raise(e.Function);
        }

        void Raise(string function)
        {
            foreach (var component in gameObject.GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethod(function, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(component, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }
}
