// Part of the Unity engine stand-in: UnityEngine.Screen, which holds the display settings.
namespace UnityEngine
{
    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
