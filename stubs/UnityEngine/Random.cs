// Stand-in for Unity's Random (UnityEngine); written for this project, not Unity's code.
// Seeded from the environment variable UNITY_RANDOM_SEED when it is set, so runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random _rng = Create();

        internal static System.Random Create()
        {
            return int.TryParse(Environment.GetEnvironmentVariable("UNITY_RANDOM_SEED"), out int seed) ? new System.Random(seed) : new System.Random();
        }

        internal static void ResetSeed() => _rng = Create();

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (float)(_rng.Next(0, 16777217) / 16777216.0);

        /// <summary>An int from min up to but not including max (min when max &lt;= min).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? _rng.Next(minInclusive, maxExclusive) : minInclusive;
        }

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }
}
