// Stands in for UnityEngine.Random: a seeded xorshift generator with Unity's range rules
// (integer Range excludes its maximum, float Range includes it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s_X, s_Y, s_Z, s_W;

        /// <summary>
        /// In this stub every run starts from seed 0, so the sequence repeats until InitState is
        /// called. Unity seeds its generator from a varying value at startup.
        /// </summary>
        static Random() => InitState(0);

        public static void InitState(int seed)
        {
            s_X = (uint)seed;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y;
            s_Y = s_Z;
            s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(Next() % (ulong)((long)minInclusive - maxExclusive)));
        }

        [Obsolete("Use Random.Range instead")]
        public static float RandomRange(float min, float max) => Range(min, max);

        [Obsolete("Use Random.Range instead")]
        public static int RandomRange(int min, int max) => Range(min, max);
    }
}
