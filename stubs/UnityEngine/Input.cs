// Part of the Unity engine stand-in: UnityEngine.Input. There is no mouse or touch screen; a press
// happens only when the start's typed line "tap" asks for one (Tap), and it counts for the next frame.
namespace UnityEngine
{
    public static class Input
    {
        static int s_TapFrame = -1;

        public static bool GetMouseButtonDown(int button) { return button == 0 && Time.frameCount == s_TapFrame; }

        /// <summary>Stand-in only: the next frame sees the left mouse button pressed (a tap on the screen).</summary>
        public static void Tap() { s_TapFrame = Time.frameCount + 1; }
    }
}
