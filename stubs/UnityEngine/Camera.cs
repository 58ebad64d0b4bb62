// Part of the Unity engine stand-in: UnityEngine.Camera, which holds its view settings; nothing is drawn.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;
    }
}
