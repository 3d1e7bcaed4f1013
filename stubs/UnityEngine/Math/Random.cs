// Stand-in for the Unity engine's Random: a shared pseudo-random source backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random s_Rng = new System.Random();

        // In [0, 1).
        public static float value { get { return (float)s_Rng.NextDouble(); } }

        // Float range includes both ends; int range excludes max.
        public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : s_Rng.Next(min, max); }
    }
}
