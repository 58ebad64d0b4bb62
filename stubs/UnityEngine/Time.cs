// Stand-in for the Unity engine (UnityEngine.Time): real time scaled by timeScale, advanced once a
// frame by EngineLoop.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_LevelLoadTime;

        public static float timeScale { get; set; } = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }

        internal static void Advance()
        {
            var now = realtimeSinceStartup;
            // As in Unity, a long stall counts as at most a third of a second.
            unscaledDeltaTime = System.Math.Min(now - unscaledTime, 1f / 3f);
            unscaledTime = now;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() { s_LevelLoadTime = time; }
    }
}
