// Part of the Unity engine stand-in: the scene-view drawing of UnityEngine.Debug; nothing is drawn.
namespace UnityEngine
{
    public static partial class Debug
    {
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }
}
