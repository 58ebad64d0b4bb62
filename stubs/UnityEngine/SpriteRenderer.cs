// Part of the Unity engine stand-in: UnityEngine.SpriteRenderer, which holds the sprite it would draw.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
