// Part of the Unity engine stand-in: UnityEngine.Sprite, a named image; nothing is drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
