// Part of the Unity engine stand-in: the position and scale of a Transform. Local values are stored;
// world values go through the parents' positions and scales (rotation is not modelled).
namespace UnityEngine
{
    public partial class Transform
    {
        Vector3 m_LocalPosition;
        Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        public Vector3 position
        {
            get
            {
                if (parent == null) return m_LocalPosition;
                var origin = parent.position;
                var scale = parent.lossyScale;
                return new Vector3(origin.x + m_LocalPosition.x * scale.x, origin.y + m_LocalPosition.y * scale.y, origin.z + m_LocalPosition.z * scale.z);
            }
            set
            {
                if (parent == null)
                {
                    m_LocalPosition = value;
                    return;
                }
                var origin = parent.position;
                var scale = parent.lossyScale;
                m_LocalPosition = new Vector3(Divide(value.x - origin.x, scale.x), Divide(value.y - origin.y, scale.y), Divide(value.z - origin.z, scale.z));
            }
        }

        internal Vector3 lossyScale
        {
            get
            {
                if (parent == null) return m_LocalScale;
                var scale = parent.lossyScale;
                return new Vector3(scale.x * m_LocalScale.x, scale.y * m_LocalScale.y, scale.z * m_LocalScale.z);
            }
        }

        /// <summary>Turns the transform towards a point; orientation is not modelled, so nothing changes.</summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { }

        static float Divide(float value, float scale) { return scale == 0f ? 0f : value / scale; }
    }
}
