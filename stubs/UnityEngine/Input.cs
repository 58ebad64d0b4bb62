// Part of the Unity engine stand-in: UnityEngine.Input. There is no mouse or touch screen, so no
// button is ever pressed.
namespace UnityEngine
{
    public static class Input
    {
        public static bool GetMouseButtonDown(int button) { return false; }
    }
}
