// Engine stand-in for UnityEngine.Random: static random numbers from a System.Random that InitState reseeds.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object s_Lock = new object();
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Random = new System.Random(s_Seed);

        // Restarts the sequence from seed; the same seed gives the same numbers.
        public static void InitState(int seed)
        {
            lock (s_Lock)
            {
                s_Seed = seed;
                s_Random = new System.Random(seed);
            }
        }

        public static int seed
        {
            get { lock (s_Lock) { return s_Seed; } }
            set { InitState(value); }
        }

        // In [0, 1], both ends included.
        public static float value
        {
            get
            {
                const int steps = 1 << 24;
                lock (s_Lock)
                {
                    return s_Random.Next(steps + 1) / (float)steps;
                }
            }
        }

        // min inclusive, max exclusive; min when they are equal; when max < min, in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
                return minInclusive;
            lock (s_Lock)
            {
                if (minInclusive < maxExclusive)
                    return (int)(minInclusive + s_Random.NextInt64((long)maxExclusive - minInclusive));
                return (int)(minInclusive - s_Random.NextInt64((long)minInclusive - maxExclusive));
            }
        }

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }
    }
}
