// Part of the Unity engine stand-in: UnityEngine.Renderer, which holds the material it would draw with.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material material { get; set; }
    }
}
