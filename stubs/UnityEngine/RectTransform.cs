// Part of the Unity engine stand-in: UnityEngine.RectTransform, the transform of a UI element.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        RectTransform() { }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    }
}
