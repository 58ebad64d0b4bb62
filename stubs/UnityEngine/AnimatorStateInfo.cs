// Part of the Unity engine stand-in: UnityEngine.AnimatorStateInfo, where an Animator's current state is.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly float m_NormalizedTime;

        internal AnimatorStateInfo(float normalizedTime) { m_NormalizedTime = normalizedTime; }

        /// <summary>The time in the state, in clip lengths: 1 when the clip has played once.</summary>
        public float normalizedTime { get { return m_NormalizedTime; } }
    }
}
