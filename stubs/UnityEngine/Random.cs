// Part of the Unity engine stand-in: UnityEngine.Random, the engine's random numbers.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float min, float max)
        {
            return min + (float)s_Random.NextDouble() * (max - min);
        }

        /// <summary>An int from min (included) to max (excluded); min when the range is empty.</summary>
        public static int Range(int min, int max)
        {
            if (max > min) return s_Random.Next(min, max);
            if (max < min) return s_Random.Next(max + 1, min + 1);
            return min;
        }
    }
}
