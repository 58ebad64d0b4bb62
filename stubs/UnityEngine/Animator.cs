// Part of the Unity engine stand-in: UnityEngine.Animator. It keeps its parameters and the triggers
// that are set; each state plays a clip one second long, at speed, while the animator is enabled.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Animator : Behaviour
    {
        const float ClipLength = 1f;

        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();
        float m_StateTime;

        public float speed { get; set; } = 1f;

        public float GetFloat(string name)
        {
            float value;
            return m_Floats.TryGetValue(name, out value) ? value : 0f;
        }

        /// <summary>Sets the trigger; the transition it starts enters a new state from its beginning.</summary>
        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
            m_StateTime = 0f;
            m_State = name;
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_StateTime = normalizedTime * ClipLength;
            m_State = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_StateTime / ClipLength);
        }

        void Update()
        {
            m_StateTime += Time.deltaTime * speed;
        }
    }
}
